/*
 * Talks to a remote licensing service over HTTP. Each public async method builds a small request
 * object carrying an actionType, serializes it to JSON and POSTs it to one endpoint with an
 * authorization header. The constructor picks the endpoint and token, and every method shares
 * them, so it must run before any request. Replies are parsed with Json.NET into
 * FMC_LicenseInfoRecord values, whose constructor accepts either of two key spellings for several
 * fields. Bad status codes and replies carrying an "error" key become exceptions, except in
 * searchActivations, which catches every exception and reports failure through a status string
 * instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FMLayoutLens_Core
{
    /// <summary>
    /// Flat license or activation record built from one JSON object. Integer fields end up 0 when
    /// their key is absent or not an integer, and string fields end up null when their key is
    /// absent.
    /// </summary>
    struct FMC_LicenseInfoRecord
    {
        public Int32 modid;

        public Int32 recid;


        public Int32 activationsAllowed;


        public Int32 activationsAvailable;


        public Int32 activationsUsed;



        public String dateCreated;
        public String dateExpires;



        public String id;


        /// <summary>
        /// Kept as an integer flag because it is read through Int32.TryParse, so a JSON true or
        /// "yes" does not parse and gives 0.
        /// </summary>
        public Int32 isExpired;



        public String license;


        public String idLicense;

        public String licensedTo;

        public String idProduct;

        public String identifier;

        /// <summary>
        /// Integer flag filled by the same key-fallback rule as isExpired.
        /// </summary>
        public Int32 isTrial;

        public String source;

        /// <summary>
        /// Reads every field by key name. A missing key makes `?.ToString()` yield null, and
        /// Int32.TryParse(null) returns false and writes 0, so an empty object gives an all-default
        /// record without throwing.
        /// </summary>
        public FMC_LicenseInfoRecord(JToken preDeserializedJSONToDynamic)
        {
            var json = preDeserializedJSONToDynamic;

            // TryParse writes 0 into the out field on any failure, so a value such as "abc" and an
            // absent key both leave 0.
            Int32.TryParse(json["modid"]?.ToString(), out modid);
            Int32.TryParse(json["recid"]?.ToString(), out recid);
            Int32.TryParse(json["activationsAllowed"]?.ToString(), out activationsAllowed);
            Int32.TryParse(json["activationsAvailable"]?.ToString(), out activationsAvailable);
            Int32.TryParse(json["activationUsed"]?.ToString(), out activationsUsed);

            {
                // dateCreated prefers the "dateCreated" key. Otherwise it keeps only the first
                // piece of "timeStampCreated" split on a space, so "12 34" becomes "12". If
                // neither key exists, it stays null.
                String tmpResult = null;
                {
                    String tmpStringA = json["dateCreated"]?.ToString();
                    if (tmpStringA != null)
                    {
                        tmpResult = tmpStringA;
                    }
                    else
                    {
                        String tmpStringB = json["timeStampCreated"]?.ToString();
                        if (tmpStringB != null)
                        {
                            string[] tmpResult2 = tmpStringB.componentsSeparatedByString(" ");

                            // When the split yields no pieces, tmpResult stays null and
                            // dateCreated is null.
                            if (tmpResult2.Length > 0)
                            {
                                tmpResult = tmpResult2[0];
                            }


                        }
                    }
                }
                dateCreated = tmpResult;
            }


            {
                String tmpStringA = json["dateExpires"]?.ToString();
                var tmpStringB = json["licenseExpireDate"]?.ToString();


                // "dateExpires" wins whenever present; otherwise "licenseExpireDate" is used, and
                // the result is null when both are missing.
                dateExpires = (tmpStringA != null) ? tmpStringA : tmpStringB;
            }

            id = json["id"]?.ToString();



            {
                // Both spellings are parsed up front, and the choice below depends only on which
                // key exists.
                Int32.TryParse(json["isExpired"]?.ToString(), out int tmpValue1);
                Int32.TryParse(json["licenseExpired"]?.ToString(), out int tmpValue2);


                // The choice tests key presence, not parse success. An "isExpired" key holding a
                // non-integer gives 0 even when "licenseExpired" holds 1.
                isExpired = (json["isExpired"] != null) ? tmpValue1 : tmpValue2;
            }


            license = json["license"]?.ToString();


            idLicense = json["idLicense"]?.ToString();
            licensedTo = json["licensedTo"]?.ToString();
            idProduct = json["idProduct"]?.ToString();
            identifier = json["identifier"]?.ToString();



            {
                Int32.TryParse(json["isTrial"]?.ToString(), out int tmpValue1);
                Int32.TryParse(json["licenseIsTrial"]?.ToString(), out int tmpValue2);


                // Same rule as isExpired: a present "isTrial" key wins over "licenseIsTrial" even
                // when its value does not parse.
                isTrial = (json["isTrial"] != null) ? tmpValue1 : tmpValue2;
            }
            source = json["source"]?.ToString();


        }
    }




    /// <summary>
    /// Stateless request wrapper apart from the endpoint, token and constants set at construction.
    /// Each call opens its own HttpClient, sends one POST and disposes the client before returning.
    /// </summary>
    class FMC_RegistrationAPIPerformer
    {

        /// <summary>
        /// Endpoint URL for every request. It is empty until the constructor assigns it.
        /// </summary>
        string kBASE_URL_FOR_ZALBEZO_API = "";
        /// <summary>
        /// Sent as the whole Authorization header value, with no scheme word added.
        /// </summary>
        string kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API = "";

        /// <summary>
        /// Sent as idProduct by searchActivations, checkLicense and activateTrial. The activate and
        /// deactivate requests carry no product code.
        /// </summary>
        string kPRODUCT_CODE_FOR_FMPERCEPTION = "YOUR_PRODUCT_ID";

        /// <summary>
        /// Fixed email sent with every trial activation request, whatever the identifier.
        /// </summary>
        string kTRIAL_ACTIVATION_EMAIL = "trialuser_WINDOWS@licensing.example";

        /// <summary>
        /// Request body for searchActivations. Json.NET serializes public fields under their own
        /// names, so renaming a field changes the JSON key the server receives.
        /// </summary>
        public class FMC_RequestSearchActivations
        {
            public string actionType;
            public string identifier;
            public string idProduct;

        }






        /// <summary>
        /// Test mode selects the development endpoint and token; otherwise the production pair is
        /// used.
        /// </summary>
        public FMC_RegistrationAPIPerformer()
        {
            if (FMC_InfoPListReader.getRegistrationAPITestMode())
            {
                kBASE_URL_FOR_ZALBEZO_API = "https://licensing-dev.example/api/v1/licensing/actions";


                kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API = "YOUR_TEST_API_TOKEN";
            }
            else
            {
                kBASE_URL_FOR_ZALBEZO_API = "https://licensing.example:3030/api/v1/licensing/actions";

                kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API = "YOUR_API_TOKEN";
            }
            // The FMLAYOUTLENS_LICENSING_URL variable overrides only the URL, never the token, so
            // an override in test mode still sends the test token. When the variable is unset,
            // GetEnvironmentVariable returns null and `??` keeps the mode-selected URL.
            kBASE_URL_FOR_ZALBEZO_API = Environment.GetEnvironmentVariable("FMLAYOUTLENS_LICENSING_URL") ?? kBASE_URL_FOR_ZALBEZO_API;
        }



        /// <summary>
        /// Returns the parsed activations with a null status on success. On any failure it returns
        /// the list as filled so far with a fixed help message as status, and it does not throw.
        /// </summary>
        public async Task<(List<FMC_LicenseInfoRecord> collection, string status)> searchActivations(string identifier)
        {
            List<FMC_LicenseInfoRecord> collect = new List<FMC_LicenseInfoRecord>();

            FMC_RequestSearchActivations payload = new FMC_RequestSearchActivations
            {
                actionType = "searchActivations"
                , identifier = identifier
                , idProduct = kPRODUCT_CODE_FOR_FMPERCEPTION
            };


            // Serialization runs on a thread-pool thread through Task.Run; the awaited string is
            // the JSON body.
            string serializedStr = await Task.Run(() => JsonConvert.SerializeObject(payload));
            // Marks the body as UTF-8 JSON through the Content-Type header.
            StringContent stringContent = new StringContent(serializedStr, Encoding.UTF8, "application/json");

            //////////////////////////////////////
            using (var httpClient = new HttpClient())
            {
                // Set authorization header value
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);


                // Every exception raised inside this try lands in the catch blocks below,
                // including the APIError exceptions thrown for bad status codes or an "error" key.
                // Callers therefore see all failures only as the status text.
                try
                {
                    // ConfigureAwait(false) lets the rest of the method continue on a pool thread
                    // instead of the caller's synchronization context.
                    var httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, stringContent).ConfigureAwait(false);

                    // If the response contains content we want to read it!
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        // The numeric status code picks the branch: 404 uses the reason phrase,
                        // and other failures look for a "message" key.
                        switch ((int)httpResponse.StatusCode)
                        {
                            case -1009: // No Internet
                                throw new APIError_InternetOffline();
                                break;
                            case 404:
                                String tmpString1 = httpResponse.ReasonPhrase?.ToString();

                                if (tmpString1 != null)
                                {
                                    throw new APIError_Message(tmpString1);
                                }
                                else
                                {
                                    throw new APIError_MissingPage();
                                }

                                break;
                            default:
                                JObject dynamicProblem = JObject.Parse(httpResponse.Content?.ToString());
                                string tmpString = dynamicProblem["message"]?.ToString();
                                if (tmpString != null)
                                {
                                    throw new APIError_Message(tmpString);
                                }
                                else
                                {
                                    throw new APIError_MissingPage();
                                }
                                break;
                        }

                    }
                    else if (httpResponse.Content != null)
                    {
                        // JObject.Parse needs the body to be a JSON object; an array or non-JSON
                        // body throws, and the catch-all below turns that into the status text.
                        JObject dynamicReply = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                        try
                        {
                            if (dynamicReply["message"] != null)
                            {
                                dynamicReply["message"].ToString();
                            }
                        }
                        catch
                        {

                        }

                        // A 2xx reply that still carries an "error" key counts as a failure. Here
                        // that failure becomes the status text through the catch-all.
                        string error = dynamicReply["error"]?.ToString();
                        if (error != null)
                        {
                            throw new APIError_Message(error);
                        }

                        if (httpResponse.StatusCode != 0)
                        {
                            // When the reply has no "activations" key, the indexer gives null and
                            // ToArray throws. The catch below then returns an empty list with the
                            // status message.
                            JToken[] dynamicActivations = dynamicReply["activations"].ToArray();

                            int arrayCount = dynamicActivations == null ? -1 : dynamicActivations.Length;
                            if (dynamicActivations != null && arrayCount > 0)
                            {
                                // Each array element becomes one record through the JToken
                                // constructor. For example, two elements give a list of two
                                // records in server order.
                                foreach (var row in dynamicActivations)
                                {
                                    collect.Add(new FMC_LicenseInfoRecord(row));
                                }
                                return (collection: collect, status: null);
                            }
                        }
                        return (collection: collect, status: null);

                    }



                    return (collection: collect, status: null);
                }
                catch (HttpRequestException ex)
                {
                    // HttpRequestException covers failures to connect or resolve the host. Its
                    // message is the same as the catch-all's, so callers cannot tell the two
                    // apart.
                    return (
                    collection: collect
                    , status: "FMPerception can not reach the registration server.  If this is not a connectivity issue, it is almost certainly an issue with a firewall blocking the connection.  Please visit http://docs.vendor.example/ for info on adjusting your firewall."
                   );
                }
                catch
                {
                    // Catches parse errors, missing keys and the APIError exceptions thrown above,
                    // all reported with the same connectivity text.
                    return (
                    collection: collect
                    , status: "FMPerception can not reach the registration server.  If this is not a connectivity issue, it is almost certainly an issue with a firewall blocking the connection.  Please visit http://docs.vendor.example/ for info on adjusting your firewall."
                   );
                }
            }
        }


        /// <summary>
        /// Body for checkLicense. Its field names are the JSON keys sent.
        /// </summary>
        public class RequestCheckLicense
        {
            public string actionType;
            public string license;
            public string idProduct;
        }


        /// <summary>
        /// Asks the server about one license key and returns the reply object as a record. There is
        /// no try/catch here, so network errors, parse errors and APIError exceptions reach the
        /// caller.
        /// </summary>
        public async Task<FMC_LicenseInfoRecord> checkLicense(string license)
        {
            FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();
            RequestCheckLicense payload = new RequestCheckLicense
            {
                actionType = "checkLicense"
                , license = license
                , idProduct = kPRODUCT_CODE_FOR_FMPERCEPTION
            };


            string serializedStr = await Task.Run(() => JsonConvert.SerializeObject(payload));
            StringContent stringContent = new StringContent(serializedStr, Encoding.UTF8, "application/json");

            //////////////////////////////////////
            using (var httpClient = new HttpClient())
            {
                // Set authorization header value
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);

                var httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, stringContent).ConfigureAwait(false);

                // If the response contains content we want to read it!
                if (!httpResponse.IsSuccessStatusCode)
                {
                    switch ((int)httpResponse.StatusCode)
                    {
                        case -1009: // No Internet
                            throw new APIError_InternetOffline();
                            break;
                        case 404:
                            // ReasonPhrase is the text after the status code on the HTTP status
                            // line, not the body.
                            string theReason = httpResponse.ReasonPhrase?.ToString();
                            if (theReason != null)
                            {
                                switch (theReason)
                                {
                                    // Both this phrase and "Not Found", the usual 404 phrase, map
                                    // to APIError_InvalidLicense. A plain 404 therefore reads as
                                    // an invalid license here, while the other methods report it
                                    // as APIError_Message("Not Found").
                                    case "License is not valid":
                                        throw new APIError_InvalidLicense();
                                    case "Not Found":
                                        throw new APIError_InvalidLicense();
                                    default:
                                        throw new APIError_Message(theReason);
                                }
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                        default:
                            // Unlike searchActivations, this reads the real body text before
                            // parsing it for a "message" key. A non-JSON error body makes Parse
                            // throw a Json.NET exception instead of an APIError.
                            JObject dynamicProblem = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                            string tmpString = dynamicProblem["message"]?.ToString();
                            if (tmpString != null)
                            {
                                throw new APIError_Message(tmpString);
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                    }
                }
                else if (httpResponse.Content != null)
                {
                    // In this method the whole reply object is the license record, not an element
                    // of a nested array.
                    JObject dynamicReply = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                    try
                    {
                        if (dynamicReply["message"] != null)
                        {
                            dynamicReply["message"].ToString();
                        }
                    }
                    catch
                    {

                    }

                    // A success status with an "error" key is still thrown as APIError_Message.
                    string error = dynamicReply["error"]?.ToString();
                    if (error != null)
                    {
                        throw new APIError_Message(error);
                    }
                    if (httpResponse.StatusCode != 0)
                    {
                        // The reply's top-level keys are read directly by the record constructor.
                        return new FMC_LicenseInfoRecord(dynamicReply);
                    }
                }
                // Reached only when a successful response has no content; it returns the
                // all-default record made at the top.
                return result;
            }
        }



        /// <summary>
        /// Body for activateLicense: the license and the machine identifier, with no product code.
        /// </summary>
        public class RequestActivateLicense
        {
            public string actionType;

            public string license;
            public string identifier;
        }


        /// <summary>
        /// Activates a license for one identifier and returns the server's reply as a record. The
        /// flow matches checkLicense, but only the "License is not valid" phrase maps to
        /// APIError_InvalidLicense; any other 404 phrase becomes APIError_Message.
        /// </summary>
        public async Task<FMC_LicenseInfoRecord> activateLicense(string license, string identifier)
        {
            FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();
            RequestActivateLicense payload = new RequestActivateLicense
            {
                actionType = "activateLicense"

                , license = license
                , identifier = identifier
            };


            string serializedStr = await Task.Run(() => JsonConvert.SerializeObject(payload));
            StringContent stringContent = new StringContent(serializedStr, Encoding.UTF8, "application/json");

            //////////////////////////////////////
            using (var httpClient = new HttpClient())
            {
                // Set authorization header value
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);
                var httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, stringContent).ConfigureAwait(false);

                // If the response contains content we want to read it!
                if (!httpResponse.IsSuccessStatusCode)
                {
                    switch ((int)httpResponse.StatusCode)
                    {
                        case -1009: // No Internet
                            throw new APIError_InternetOffline();
                            break;
                        case 404:
                            string theReason = httpResponse.ReasonPhrase.ToString();
                            if (theReason != null)
                            {
                                // Any other reason phrase is passed through verbatim as the
                                // exception message.
                                switch (theReason)
                                {
                                    case "License is not valid":
                                        throw new APIError_InvalidLicense();
                                    default:
                                        throw new APIError_Message(theReason);
                                }
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                        default:
                            // The error body must parse as a JSON object; its "message" value
                            // becomes the exception text, and without one APIError_MissingPage is
                            // thrown.
                            JObject dynamicProblem = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                            string tmpString = dynamicProblem["message"]?.ToString();
                            if (tmpString != null)
                            {
                                throw new APIError_Message(tmpString);
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                    }
                }
                else if (httpResponse.Content != null)
                {
                    // Reads and parses the success body; nothing is cached between calls.
                    JObject dynamicReply = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                    try
                    {
                        if (dynamicReply["message"] != null)
                        {
                            dynamicReply["message"].ToString();
                        }
                    }
                    catch
                    {

                    }

                    string error = dynamicReply["error"]?.ToString();
                    if (error != null)
                    {
                        throw new APIError_Message(error);
                    }
                    if (httpResponse.StatusCode != 0)
                    {
                        // Returns the server's view of the license after activation, parsed with
                        // the same key fallbacks as every other reply.
                        return new FMC_LicenseInfoRecord(dynamicReply);
                    }
                }
                return result;
            }
        }






        /// <summary>
        /// Body for deactivateLicense, with the same fields as the activation request.
        /// </summary>
        public class RequestDeactivateLicense
        {
            public string actionType;
            public string license;
            public string identifier;
        }


        /// <summary>
        /// Releases one identifier's activation of a license. It returns the server's reply as a
        /// record, and errors propagate exactly as in activateLicense.
        /// </summary>
        public async Task<FMC_LicenseInfoRecord> deactivateLicense(string license, string identifier)
        {
            FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();
            RequestDeactivateLicense payload = new RequestDeactivateLicense
            {
                actionType = "deactivateLicense"

                , license = license
                , identifier = identifier
            };


            string serializedStr = await Task.Run(() => JsonConvert.SerializeObject(payload));
            StringContent stringContent = new StringContent(serializedStr, Encoding.UTF8, "application/json");

            //////////////////////////////////////
            using (var httpClient = new HttpClient())
            {
                // Set authorization header value
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);
                var httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, stringContent).ConfigureAwait(false);

                // If the response contains content we want to read it!
                if (!httpResponse.IsSuccessStatusCode)
                {
                    switch ((int)httpResponse.StatusCode)
                    {
                        case -1009: // No Internet
                            throw new APIError_InternetOffline();
                            break;
                        case 404:
                            string theReason = httpResponse.ReasonPhrase.ToString();
                            if (theReason != null)
                            {
                                switch (theReason)
                                {
                                    // This phrase gives APIError_InvalidLicense; other 404
                                    // phrases, including "Not Found", give APIError_Message.
                                    case "License is not valid":
                                        throw new APIError_InvalidLicense();
                                    default:
                                        throw new APIError_Message(theReason);
                                }
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                        default:
                            JObject dynamicProblem = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                            string tmpString = dynamicProblem["message"]?.ToString();
                            if (tmpString != null)
                            {
                                throw new APIError_Message(tmpString);
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                    }
                }
                else if (httpResponse.Content != null)
                {
                    JObject dynamicReply = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                    try
                    {
                        if (dynamicReply["message"] != null)
                        {
                            dynamicReply["message"].ToString();
                        }
                    }
                    catch
                    {

                    }

                    string error = dynamicReply["error"]?.ToString();
                    if (error != null)
                    {
                        throw new APIError_Message(error);
                    }
                    if (httpResponse.StatusCode != 0)
                    {
                        // The reply is parsed into a record the same way as for activation.
                        return new FMC_LicenseInfoRecord(dynamicReply);
                    }
                }
                return result;
            }
        }









        /// <summary>
        /// Body for activateTrial. The email is always kTRIAL_ACTIVATION_EMAIL, not supplied by the
        /// caller.
        /// </summary>
        public class RequestActivateTrial
        {
            public string actionType;

            public string identifier;
            public string idProduct;
            public string email;
        }


        /// <summary>
        /// Starts a trial for one machine identifier under the configured product code and returns
        /// the reply as a record. Errors propagate as in activateLicense.
        /// </summary>
        public async Task<FMC_LicenseInfoRecord> activateTrial(string identifier)
        {
            FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();
            RequestActivateTrial payload = new RequestActivateTrial
            {
                actionType = "activateTrial"
                , identifier = identifier
                , idProduct = kPRODUCT_CODE_FOR_FMPERCEPTION
                , email = kTRIAL_ACTIVATION_EMAIL
            };


            string serializedStr = await Task.Run(() => JsonConvert.SerializeObject(payload));
            StringContent stringContent = new StringContent(serializedStr, Encoding.UTF8, "application/json");

            //////////////////////////////////////
            using (var httpClient = new HttpClient())
            {
                // Set authorization header value
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);
                var httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, stringContent).ConfigureAwait(false);

                // If the response contains content we want to read it!
                if (!httpResponse.IsSuccessStatusCode)
                {
                    switch ((int)httpResponse.StatusCode)
                    {
                        case -1009: // No Internet
                            throw new APIError_InternetOffline();
                            break;
                        case 404:
                            string theReason = httpResponse.ReasonPhrase.ToString();
                            if (theReason != null)
                            {
                                switch (theReason)
                                {
                                    // Same 404 mapping as activation: only this phrase gives
                                    // APIError_InvalidLicense.
                                    case "License is not valid":
                                        throw new APIError_InvalidLicense();
                                    default:
                                        throw new APIError_Message(theReason);
                                }
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                        default:
                            JObject dynamicProblem = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                            string tmpString = dynamicProblem["message"]?.ToString();
                            if (tmpString != null)
                            {
                                throw new APIError_Message(tmpString);
                            }
                            else
                            {
                                throw new APIError_MissingPage();
                            }
                            break;
                    }
                }
                else if (httpResponse.Content != null)
                {
                    JObject dynamicReply = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());
                    try
                    {
                        if (dynamicReply["message"] != null)
                        {
                            dynamicReply["message"].ToString();
                        }
                    }
                    catch
                    {

                    }

                    string error = dynamicReply["error"]?.ToString();
                    if (error != null)
                    {
                        throw new APIError_Message(error);
                    }
                    if (httpResponse.StatusCode != 0)
                    {
                        // The returned record's isTrial and dates come from whichever key
                        // spellings the reply uses.
                        return new FMC_LicenseInfoRecord(dynamicReply);
                    }
                }
                return result;

            }
        }
    }

    /// <summary>
    /// Exception with no members of its own; callers can tell it apart only by its type.
    /// </summary>
    class APIError_Unknown : Exception
    {
    }

    /// <summary>
    /// Thrown by the -1009 status branch in each request method; it carries no message of its own.
    /// </summary>
    class APIError_InternetOffline : Exception
    {
    }
}
