/*
 * Produces the HTML page shown when an authorization redirect completes. It loads an HTML template
 * embedded in the assembly and replaces its placeholder tokens with localized title and message
 * text. Any failure while reading or filling the template returns null, so callers must cope with
 * a missing page.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace EasySetup.App.Model
{
    internal class RedirectHtmlService
    {
        private static string appName = "Rendatix EasySetup";
        /// <summary>
        /// This must match the embedded resource's full manifest name. If it does not, no stream is
        /// found, the reader constructor throws, and the catch returns null.
        /// </summary>
        private static string htmlResourceName = "EasySetup.App.Resource.Html.OAuthRedirect.html";

        public static string GetOAuthRedirectHtml()
        {
            var title = Properties.Resources.ZALDENO_AUTH_COMPLETE_TITLE;
            var mainMessage = Properties.Resources.ZALDENO_AUTH_COMPLETE_MESSAGE_MAIN;
            var suubMessage = Properties.Resources.ZALDENO_AUTH_COMPLETE_SUB_MESSAGE;

            return ReplaceHtmlParts(title, mainMessage, suubMessage);
        }

        /// <summary>
        /// The replacements run in a chain on the raw template text. A token missing from the
        /// template is simply left out, and no error is raised.
        /// </summary>
        private static string ReplaceHtmlParts(string title, string mainMessage, string subMessage)
        {
            try
            {
                using (var manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(htmlResourceName))
                using (var sr = new StreamReader(manifestResourceStream, Encoding.UTF8))
                {
                    var resource = sr.ReadToEnd();
                    sr.Close();

                    return resource
                        .Replace("__TITLE_FOR_REPLACE__", title)
                        .Replace("__MAIN_MESSAGE_FOR_REPLACE__", mainMessage)
                        .Replace("__SUB_MESSAGE_FOR_REPLACE__", string.Format(subMessage, appName)) 
                        .Replace("__COPYRIGHT__", "(C) 2023 Rendatix Industries, Ltd. All Rights Reserved.")
                        ;
                }

            }
            catch
            {
                // A missing resource, a read error, or a sub message with bad format braces all
                // end up here.
                return null;
            }

        }


    }
}
