/*
 * Checks whether WebP images work, in two stages. First, an HTTP GET of a WebP image URL must
 * succeed; then, converting the image at absolutePngImageUrl to WebP with ImageProcessor must not
 * throw. The result is true only when both pass. Before the request, it sets ServicePointManager's
 * protocols and certificate callback, which are process-wide and stay in effect for later requests
 * in the application domain.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net;
using ImageProcessor;
using ImageProcessor.Plugins.WebP.Imaging.Formats;

namespace LanraVex.Modules.LanraVexGallery
{
    public class WebpHelper
    {
        /// <summary>
        /// Created on first use and reused, so repeated calls assign the same delegate.
        /// </summary>
        static RemoteCertificateValidationCallback cbXValidate;
        public static bool CheckWebpImage(string absoluteWebpimageUrl, string absolutePngImageUrl)
        {
            bool result = false;
            try
            {
                try
                {
                    // A failure to set the protocols is swallowed, so the check still runs with
                    // whatever protocols were already in force.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                                       | System.Net.SecurityProtocolType.Tls11
                                                                       | System.Net.SecurityProtocolType.Tls12;
                }
                catch
                {
                }
                if (cbXValidate == null)
                {
                    cbXValidate = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                }
                // Replaces any callback already registered with one that accepts only certificates
                // without policy errors.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = cbXValidate;

                HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create(absoluteWebpimageUrl);
                request.Method = "get";
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                request.Accept = "*/*";
                request.ServicePoint.ConnectionLimit = 20;
                request.AllowAutoRedirect = true;
                request.MaximumAutomaticRedirections = 5;
                // A value of -1 disables the timeout, so an unresponsive server blocks this call
                // without limit.
                request.Timeout = -1;
                request.KeepAlive = true;
                request.UseDefaultCredentials = true;
                request.Headers.Add("cookie",".DNNROLES=False");
                // A 4xx or 5xx status makes GetResponse throw WebException, which the catch below
                // turns into false. Reaching the next lines means the URL answered with a success
                // status after at most 5 redirects.
                WebResponse wr = request.GetResponse();
                string source = string.Empty;
                using (StreamReader sr = new StreamReader(wr.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    source = sr.ReadToEnd();
                }
                wr.Close();
                result = true;
            }
            catch
            {
                result = false;
                return result;
            }
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var imageFactory = new ImageFactory(false))
                    {
                        // The encoded WebP goes into a MemoryStream that is then disposed. Only
                        // whether loading and encoding at quality 95 throws decides the result.
                        imageFactory.Load(absolutePngImageUrl)
                            .Format(new WebPFormat())
                            .Quality(95)
                            .Save(ms);
                    }
                }
            }
            catch (Exception exc)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Validates the remote SSL certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns><see langword="true"/> when the certificate has no policy errors</returns>
        static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
