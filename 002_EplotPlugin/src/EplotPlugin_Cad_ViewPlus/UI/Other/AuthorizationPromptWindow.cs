using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.Other
{
    public class AuthorizationPromptWindow : EplotWindowBase
    {
        private readonly TextBox user = new TextBox();
        private readonly PasswordBox password = new PasswordBox { Margin = new Thickness(2) };
        private readonly TextBlock status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2) };

        public AuthorizationPromptWindow() : base("登录易普账号", 360, 210)
        {
            ResizeMode = ResizeMode.NoResize;
            Content = Frame(
                Form(("账号", user), ("密码", password)),
                status,
                Row(MakeButton("登录", SignIn), MakeButton("取消", Close)));
        }

        public static IAuthorizationManager CreateManager()
        {
            return new OnlineAuthorizationManager(() => new AuthorizationPromptWindow().ShowDialog(), m => MessageBox.Show(m, "易普出图"));
        }

        private async void SignIn()
        {
            status.Text = "正在登录...";
            try
            {
                string body = JsonConvert.SerializeObject(new { username = user.Text, password = password.Password });
                string url = Singleton<Config>.Instance.AccountUrl;
                string answer = await Task.Run(() =>
                {
                    using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        return client.UploadString(url, "POST", body);
                    }
                });
                JObject json = JObject.Parse(answer);
                JToken data = json["data"] as JObject ?? json;
                string token = (string)(data["token"] ?? data["Token"]);
                if (string.IsNullOrEmpty(token))
                {
                    status.Text = "登录失败：" + (string)(json["message"] ?? json["Message"]);
                    return;
                }
                AccountSession.UserToken = token;
                JToken features = data["features"] ?? data["Features"];
                AccountSession.Features = features == null ? new System.Collections.Generic.HashSet<string>() : features.Values<string>().ToHashSet();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                status.Text = "登录失败：" + ex.Message;
            }
        }
    }
}
