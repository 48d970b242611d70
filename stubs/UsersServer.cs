// Stand-in for the users login service behind the DrupalUsersUrl setting, so that Auth runs on this machine.
// It answers a form POST of username and password_md5 from a text file of users, a line each:
// login md5-of-password role;role
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MivaTia.PrimeHandle.Stubs
{
    /// <summary>
    /// Stand-in for the users login service
    /// </summary>
    public class UsersServer : StubServer
    {
        private Dictionary<string, string[]> _users = new Dictionary<string, string[]>();

        /// <param name="prefix">the listener prefix, such as http://127.0.0.1:8081/users/</param>
        /// <param name="usersFile">the users file</param>
        public UsersServer(string prefix, string usersFile) : base(prefix)
        {
            foreach (string line in File.ReadAllLines(usersFile))
            {
                string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length >= 2 && !fields[0].StartsWith("#"))
                    _users[fields[0]] = fields;
            }
        }

        /// <summary>
        /// Answers login:true and the roles where the login and password hash are right, login:false otherwise
        /// </summary>
        protected override void Handle(HttpListenerContext context)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            foreach (string pair in body.Split('&'))
            {
                string[] parts = pair.Split('=');
                if (parts.Length == 2)
                    form[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] = Uri.UnescapeDataString(parts[1].Replace('+', ' '));
            }
            string answer = "login:false";
            string[] user;
            if (form.ContainsKey("username") && form.ContainsKey("password_md5")
                && _users.TryGetValue(form["username"], out user) && user[1] == form["password_md5"])
            {
                answer = "login:true\n";
                if (user.Length > 2)
                    answer += "role:" + string.Join(";role:", user[2].Split(';'));
            }
            byte[] data = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
