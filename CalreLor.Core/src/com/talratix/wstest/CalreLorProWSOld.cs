using System.CodeDom.Compiler;

namespace CalreLor.Core.com.talratix.wstest
{
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void confirm_terms_of_use_v10CompletedEventHandler(object sender, confirm_terms_of_use_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void get_anonymous_tool_config_v10CompletedEventHandler(object sender, get_anonymous_tool_config_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void get_tool_config_v10CompletedEventHandler(object sender, get_tool_config_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void get_tool_config_v20CompletedEventHandler(object sender, get_tool_config_v20CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void helloCompletedEventHandler(object sender, helloCompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void register_existing_user_v10CompletedEventHandler(object sender, register_existing_user_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void register_new_user_v10CompletedEventHandler(object sender, register_new_user_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void reset_password_v10CompletedEventHandler(object sender, reset_password_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void search_articles_v10CompletedEventHandler(object sender, search_articles_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void send_message_v10CompletedEventHandler(object sender, send_message_v10CompletedEventArgs e);
}
