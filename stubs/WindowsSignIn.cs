// Stand-in for Windows sign-in (IIS integrated authentication), which can't be had here: every
// request is signed in as the user named by appSettings["StandInSignInUser"] of the site's Web.config.
using System.Configuration;
using System.Security.Principal;
using System.Web;

namespace Gallerel.Stubs
{
    public class WindowsSignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                string userName = ConfigurationManager.AppSettings["StandInSignInUser"];

                if (!string.IsNullOrEmpty(userName))
                    ((HttpApplication)sender).Context.User = new GenericPrincipal(new GenericIdentity(userName, "Negotiate"), new string[0]);
            };
        }

        public void Dispose()
        {
        }
    }
}
