using System.CodeDom.Compiler;

namespace CalreLor.Core.com.talratixTools.ws
{
[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void confirm_terms_of_use_v10CompletedEventHandler(object sender, confirm_terms_of_use_v10CompletedEventArgs e);

[GeneratedCode("System.Web.Services", "4.8.4084.0")]
public delegate void get_tool_config_v20CompletedEventHandler(object sender, get_tool_config_v20CompletedEventArgs e);
}
