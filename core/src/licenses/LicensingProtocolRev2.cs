/*
 * Sends licence check, activation and deactivation requests to a licence server as form-encoded
 * POSTs, and turns each text reply into a LicenseStatus. Each public method builds a dictionary of
 * fields: the product revision and version, the credentials, and machine identifiers. It sends
 * them through post, which yields null when the request throws, and then reads the reply with
 * Parser. parseServResponse runs first on every reply, and any non-null status it returns is
 * final. Otherwise each method applies its own marker tests. All instances share one static
 * HttpClient, and every request goes to server when that is set, or to the built-in address
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using core.diagnostics;
using core.system;
using core.util;

namespace core.licenses
{
    public class LicensingProtocolRev2 : LicensingProtocol
    {
        private static readonly string braraLioURLraw = "https://www.licensing.example/apps/2FADesktop/licensing/Rev5-";
        private static readonly string braraLioURL = "https://www.licensing.example/apps/2FADesktop/licensing/Rev5.php";
        /// <summary>
        /// Shared by every instance. When URL is an absolute address, BaseAddress plays no part in
        /// the request.
        /// </summary>
        private static readonly System.Net.Http.HttpClient client = new HttpClient { BaseAddress = core.system.ProductInfo.braraLioURL };

        /// <summary>
        /// Returns the reply body whatever the HTTP status code, because PostAsync does not throw
        /// on non-success codes. Any exception, such as a network error, timeout or cancellation,
        /// is logged and becomes null, which callers report as a network failure.
        /// </summary>
        private static async Task<string> post(Dictionary<string, string> b)
        {
            string a = null;
            try
            {
                var content = new FormUrlEncodedContent(b);
                HttpResponseMessage response = await client.PostAsync(URL, content);
                a = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Logging.error(null, LogTag.Exception, "License server request failed: " + CultureServices.ExceptionFormatter.Invoke(ex) + ".");
                a = null;
            }
            return a;
        }

        /// <summary>The licence server's address when a setting names one (ApplicationSettings.licenseServer); else the address above.</summary>
        public static string server;

        /// <summary>
        /// Read on each request, so assigning server changes the target from the next call on.
        /// </summary>
        private static string URL
        {
            get
            {
                return server ?? braraLioURL;
            }
        }

        public LicensingProtocolRev2()
        {
            // The client is static, so this timeout applies to all instances, not just this one.
            client.Timeout = LicensingProtocol.PROTOCOL_TIMEOUT;
        }

        /// <summary>
        /// Returns a status only for replies it settles; null tells the caller to apply its own
        /// tests. A reply matching "0" and "9" but not "1" gives Failure. Any other reply matching
        /// "0" gives null. A reply that does not match "0" but matches "1" gives Deactivated.
        /// Because the "0" test comes first, a reply matching both "0" and "1" yields null.
        /// </summary>
        LicensingProtocol.LicenseStatus parseServResponse(Parser response)
        {
            string responseString = response.response;
            if (Nutmeg.Matcher.Invoke(responseString, "0"))
            {
                if (Nutmeg.Matcher.Invoke(responseString, "9") && !Nutmeg.Matcher.Invoke(responseString, "1"))
                {
                    string message = "Unknown error: " + response.response + ".";
                    Logging.error(this, LogTag.Exception, message);
                    return new LicensingProtocol.Failure(core.util.Tx.t["licensingprotocol.ls.err.unknown.msg"]);
                }
                return null;
            }

            if (Nutmeg.Matcher.Invoke(responseString, "1"))
                return new LicensingProtocol.Deactivated(core.util.Tx.t["licensingprotocol.deactivated.msg.success"]);

            return null;
        }

        /// <summary>
        /// Re-validates a stored licence using its saved credentials plus the CPU ID and computer
        /// name.
        /// </summary>
        public override async Task<LicenseStatus> checkAsync(LicenseData localLicense)
        {
            Dictionary<string, string> values = new Dictionary<string, string> {
               {"checkFlags",  "16"},
               {"sq", string.Format("{0}", core.system.ProductInfo.revision)},
               {"pl", core.system.ProductInfo.versionStr},
               {  "mddt",  localLicense.username },
               { "13",  localLicense.password },
               { "x",   core.util.SystemUtil.systemIDs.CPUID },

            };

            values.Add("xz", core.util.SystemUtil.systemIDs.ComputerName);

            string a = await post(values);

            // Only null counts as a network failure here, so an empty reply still goes to Parser.
            if (a == null)
                return new Failure(core.util.Tx.t["licensingprotocol.ls.err.network.msg"]);

            try
            {
                Parser parser = new Parser(a);
                LicenseStatus status = parseServResponse(parser);
                if (status != null)
                    return status;

                string res = parser.response;
                // A reply matching "8" but not "7" reports the licence as not activated. Every
                // other reply is read as activation data.
                if (!Nutmeg.Matcher.Invoke(res, "7") && Nutmeg.Matcher.Invoke(res, "8"))
                    return new Deactivated(core.util.Tx.t["licensingprotocol.deactivated.msg.not_activated"]);

                var maxMobiles = parser.getInteger("max_accounts");
                // The default passed is now plus AutoDeactivateInterval; with a 30-day interval, a
                // check made now defaults to 30 days ahead.
                var eachMobileRefreshAt = parser.getDateTime("eachmobilerefreshat", (DateTime?)DateTime.Now.Add(core.settings.Default.AutoDeactivateInterval));
                var expiresDate = parser.getDateTimeNullable("expiration_date");
                var product_key = parser.getString("product_key", null);
                var request_id = parser.getString("request_id", string.Empty);
                // The new LicenseData starts from localLicense and adds the values just read from
                // the reply.
                return new Activated(new LicenseData(localLicense, expiresDate, eachMobileRefreshAt, maxMobiles, product_key, request_id));
            }
            catch (Exception ex)
            {
                // Any exception thrown while parsing or reading fields ends here and becomes a
                // connection Failure.
                Logging.error(this, LogTag.Exception, "License check failed: " + CultureServices.ExceptionFormatter.Invoke(ex));
                return new Failure(core.util.Tx.t["licensingprotocol.ls.err.serv_connection.msg"]);
            }
        }

        /// <summary>
        /// Sends the same fields as checkAsync, but with credentials supplied by the caller.
        /// </summary>
        public override async Task<LicenseStatus> activateAsyc(string username, string password)
        {
            Dictionary<string, string> values = new Dictionary<string, string> {
               {"checkFlags",  "16"},
               {"sq", string.Format("{0}", core.system.ProductInfo.revision)},
               {"pl", core.system.ProductInfo.versionStr},
               {  "mddt",  username },
               { "13",  password },
               { "x",   core.util.SystemUtil.systemIDs.CPUID },

            };

            values.Add("xz", core.util.SystemUtil.systemIDs.ComputerName);

            string a = await post(values);

            // Unlike checkAsync, an empty reply also counts as a network failure.
            if (string.IsNullOrEmpty(a))
                return new Failure(core.util.Tx.t["licensingprotocol.ls.err.network.msg"]);

            try
            {
                Parser parser = new Parser(a);
                LicenseStatus status = parseServResponse(parser);
                if (status != null)
                    return status;

                string res = parser.response;
                // Only a reply matching "7" produces Activated, built from the caller's
                // credentials.
                if (Nutmeg.Matcher.Invoke(res, "7"))
                {
                    var maxMobiles = parser.getInteger("max_accounts");
                    var eachMobileRefreshAt = parser.getDateTime("eachmobilerefreshat", (DateTime?)DateTime.Now.Add(core.settings.Default.AutoDeactivateInterval));
                    var expiresDate = parser.getDateTimeNullable("expiration_date");
                    var product_key = parser.getString("product_key", null);
                    var request_id = parser.getString("request_id", string.Empty);
                    return new Activated(new LicenseData(username, password, expiresDate, eachMobileRefreshAt, maxMobiles, product_key, request_id));
                }

                // A "0" reply reaches this point whenever parseServResponse returned null for it.
                if (Nutmeg.Matcher.Invoke(res, "0"))
                    return new Deactivated(core.util.Tx.t["licensingprotocol.deactivated.msg.success"]);

                return new Failure(core.util.Tx.t["licensingprotocol.ls.err.unknown.msg"]);
            }
            catch (Exception ex)
            {
                Logging.error(this, LogTag.Exception, "License activation failed: " + CultureServices.ExceptionFormatter.Invoke(ex));
                return new Failure(core.util.Tx.t["licensingprotocol.ls.err.serv_connection.msg"]);
            }
        }

        /// <summary>
        /// Sends the credentials and CPU ID but no computer name. Its failure messages use
        /// different text keys from the other two methods.
        /// </summary>
        public override async Task<LicenseStatus> deactivateAsync(string username, string password)
        {
            Dictionary<string, string> values = new Dictionary<string, string> {
               {"checkFlags",  "16"},
               {"sq", string.Format("{0}", core.system.ProductInfo.revision)},
               {"pl", core.system.ProductInfo.versionStr},
               {  "mddt",  username },
               { "13",  password },
            };

            values.Add("x", core.util.SystemUtil.systemIDs.CPUID);

            string a = await post(values);

            if (a == null)
                return new Failure(core.util.Tx.t["licensingprotocol.err.network"]);

            try
            {
                Parser parser = new Parser(a);
                LicenseStatus l = parseServResponse(parser);

                if (l != null)
                    return l;

                string res = parser.response;
                // A reply accepted by this marker test is reported as a successful deactivation.
                if (Nutmeg.Matcher.Invoke(res, ("⏐⊮∰▄"
  + "ཋ╒☰⊜ⶻ⁲▻⎸₠⳿೩")
  + "ー⃰⹦⎍⌨⧿"))
                    return new Deactivated(core.util.Tx.t["licensingprotocol.deactivated.msg.success"]);

                if (!Nutmeg.Matcher.Invoke(res, ("ໜྂ⧷⳿⪍"
  + "⾍⻩☰╒⻞⎃⵴")
  + "ೱ⬦⹴ⰿ࿈⎧"))
                    parser.getInteger("count");

                // Every reply not settled above is reported as not activated.
                return new Deactivated(core.util.Tx.t["licensingprotocol.deactivated.msg.not_activated"]);
            }
            catch (Exception ex)
            {
                // Parser errors here produce a deactivation-specific Failure rather than the
                // connection message.
                Logging.error(this, LogTag.Exception, "License deactivation failed: " + CultureServices.ExceptionFormatter.Invoke(ex));
                return new Failure(core.util.Tx.t["licensingprotocol.err.failed_to_deactivate"]);
            }
        }
    }
}
