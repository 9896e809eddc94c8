#pragma warning disable 1591

namespace CalreLor.Core.com.talratixTools.ws {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void get_anonymous_tool_config_v10CompletedEventHandler(object sender, get_anonymous_tool_config_v10CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void get_tool_config_v10CompletedEventHandler(object sender, get_tool_config_v10CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void helloCompletedEventHandler(object sender, helloCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void register_existing_user_v10CompletedEventHandler(object sender, register_existing_user_v10CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void register_new_user_v10CompletedEventHandler(object sender, register_new_user_v10CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void reset_password_v10CompletedEventHandler(object sender, reset_password_v10CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void search_articles_v10CompletedEventHandler(object sender, search_articles_v10CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void send_message_v10CompletedEventHandler(object sender, send_message_v10CompletedEventArgs e);
}

#pragma warning restore 1591
