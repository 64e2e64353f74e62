/*
 * Application and session event handlers for the site, all empty, so startup, errors, sessions and
 * shutdown get only default ASP.NET handling.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace Parametrizacao
{
    public class Global : System.Web.HttpApplication
    {

        void Application_Start(object sender, EventArgs e) {}

        void Application_End(object sender, EventArgs e) {}

        void Application_Error(object sender, EventArgs e) {}

        void Session_Start(object sender, EventArgs e) {}

        void Session_End(object sender, EventArgs e) {}
    }
}
