/*
 * Registers a process-wide callback with ServicePointManager. For an HttpWebRequest whose URI
 * starts with a registered prefix, Validate accepts the server certificate whatever its policy
 * errors. For any other request it accepts the certificate only when there are no errors. Enable
 * and Disable attach and detach the callback. The prefix set is shared static state changed by
 * AllowCertificate, DisableCertificate and DisableAllCertificates.
 */
using Valvavan.SDK.Communication.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Valvavan.SDK.Communication.HES.Client
{
    /// <summary>
    /// Allows to disable/enable certificates validation for outgoing web requests
    /// </summary>
    public static class EndpointCertificateManager
    {
        /// <summary>
        /// Guards Enable so the callback is attached at most once; a repeat Enable returns without
        /// adding a second delegate.
        /// </summary>
        static bool _enabled = false;
        static HashSet<string> _allowedCertificates = new HashSet<string>();


        public static void Enable(ILog log = null)
        {
            if (_enabled)
                return;

            _enabled = true;
            ServicePointManager.ServerCertificateValidationCallback += Validate;
            Log(log, "Enabled");
        }

        public static void Disable(ILog log = null)
        {
            // Removing a delegate that was never added does nothing, so Disable is harmless before
            // Enable or when called twice.
            ServicePointManager.ServerCertificateValidationCallback -= Validate;
            _enabled = false;
            Log(log, "Disabled");
        }

        /// <summary>
        /// Entries are matched as prefixes of AbsoluteUri, which begins with the scheme, so a bare
        /// host name never matches; adding a duplicate leaves the set unchanged.
        /// </summary>
        public static void AllowCertificate(string domain) => _allowedCertificates.Add(domain);

        public static void DisableCertificate(string domain) => _allowedCertificates.Remove(domain);

        public static void DisableAllCertificates() => _allowedCertificates.Clear();


        static bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only HttpWebRequest senders are compared with the allowed prefixes; any other sender
            // goes straight to the policy-error test below.
            var request = sender as HttpWebRequest;
            if (request != null)
            {
                foreach (var domain in _allowedCertificates)
                {
                    if (MatchesDomain(request.Address.AbsoluteUri, domain))
                    {
                        return true;
                    }
                }
            }

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        static bool MatchesDomain(string uri, string domain)
        {
            if (string.IsNullOrEmpty(domain) || !uri.StartsWith(domain, StringComparison.InvariantCultureIgnoreCase))
                return false;

            return uri.Length == domain.Length || domain.EndsWith("/") || "/:?#".IndexOf(uri[domain.Length]) >= 0;
        }

        static void Log(ILog log, string message)
        {
            if (log != null)
                log.WriteLine(nameof(EndpointCertificateManager), message, LogErrorSeverity.Information, null);
        }

        static void Log(ILog log, Exception ex)
        {
            if (log != null)
                log.WriteLine(nameof(EndpointCertificateManager), ex, LogErrorSeverity.Error);
        }

    }
}
