using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MivaTia.PrimeHandle.Utils;
using System.Threading;
using MivaTia.PrimeHandle.Data;
namespace MivaTia.PrimeHandle
{
    /// <summary>
    /// used in  server methods to authorize access
    /// </summary>
    public class Auth
    {

        /// <summary>
        /// makes request to the drupal /users service with user and password
        /// and returns the response text
        /// </summary>
        /// <param name="login">valid login name</param>
        /// <param name="password">password</param>
        /// <returns>the response text, or an empty string if the service could not be reached</returns>
        private static string MakeAuthRequest(string login, string password)
        {
            //makes a few attempts if service is temporary not available
            int retryCount = 2;
            // Up to three attempts. Each failure lowers retryCount from 2, and continue re-tests
            // the loop condition, so the third failure leaves it at -1 and falls through to return
            // "". A one-second pause follows every failure, including the last.
            do
            {
                HTTPWorker auth = new HTTPWorker();
                auth.Url = Config.GetDrupalUsersUrl();

                auth.Type = HTTPRequestType.Post;
                auth.AddValue("username", login);

                // Only the lowercased MD5 of the password is posted, never the plain text.
                string md5 = MivaTia.PrimeHandle.Utils.Utils.GetMd5Sum(password).ToLower();
                auth.AddValue("password_md5", md5);

                auth.AddValue("form_id", "user_login");
                auth.AddValue("op", "Log in");
                string responseText = "";
                try
                {
                    auth.SendRequest();
                    responseText = auth.ResponseText;
                }
                catch
                {
                    retryCount--;
                    Thread.Sleep(1000);
                    continue;
                }

                // Any response that arrives is returned at once, even an empty or failed-login
                // one. Only exceptions are retried.
                return responseText;
            }
            while (retryCount >= 0);
            return "";
        }
        /// <summary>
        /// Checks user and password using server methods  
        /// </summary>
        /// <param name="login">valid login name</param>
        /// <param name="password">password</param>
        /// <param name="method">method name - to check the access</param>
        /// <param name="error">string builder to accumulate error messages</param>
        /// <returns>true if the login is allowed to execute the given method</returns>
        public static bool CheckUser(string login, string password, string method,StringBuilder error  )
        {

            // With no builder from the caller, messages go to a local one and are lost.
            if (error == null) 
                error = new StringBuilder();
            try
            {
                string responseText = MakeAuthRequest(login, password);

                List<string> roles = new List<string>();

                if (responseText.Contains("login:true"))
                {
                    // Roles come from a second, identical request to the service.
                    roles = GetUserRoles(login, password);
                    // Every logged-in user without webdav_admin also gets webdav_member. An
                    // unreachable service yields "", so the user gets only webdav_guest.
                    if (!roles.Contains("webdav_admin"))
                        roles.Add("webdav_member");
                }
                else roles.Add("webdav_guest");

                //Check it from database table access

                PrimeHandleAccessData accessData = new PrimeHandleAccessData();
                bool ret = accessData.CanExecuteMethod(roles, method);
                if (!ret)
                    error.Append(string.Format("User {0} is not authorized to execute {1}", login , method));


                return ret;
            }
            catch (Exception ex)
            {
                // Errors from the request or the access lookup deny access instead of propagating.
                error.AppendLine(ex.ToString()); 
                return false;
            }
            

        }

        /// <summary>
        /// makes request with user login and password - returns the role attribute
        /// </summary>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static  List<string> GetUserRoles(string login, string password  )
        {
            
            string responseText = MakeAuthRequest(login, password);
            string roleText = responseText.Replace("login:true", "");
            // Example: "login:true role:admin; role:member" gives admin and member. An empty
            // response gives an empty list.
            return ExtractRoles(roleText);
        }
        /// <summary>
        /// extracts roles from the string with attributes role:admin ; role:member
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static List<string> ExtractRoles( string s )
        {
            // Every "role:" is removed, also inside a name. Blank pieces are dropped and
            // duplicates are kept.
            s = s.Replace("role:","");
            string[] sRoles = s.Split(';');
            List<string> roles = new List<string>();
            foreach (string role in sRoles)
            {
                string sRole = role.Trim();
                if (sRole != "")
                    roles.Add(sRole);
            }
            return roles;
            
         }
     }
}
