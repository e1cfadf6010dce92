/*
 * Builds the service URLs used by the remote host client and sends request bodies through
 * NetworkUtilities. MakeAdminActionUrl and MakeAdminDataUrl differ only in the path segment they
 * insert before the action name. Both go through MakeAdminUrl, which adds a fixed request version
 * and up to two query parameters. The PUT and POST helpers both call JsonRequest with the matching
 * HTTP method.
 */
using System;
using System.Net;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.CloudConnect.RemoteAgentNRA
{
    public class WebHelper
    {
        public static string BaseURL(string address)
        {
            string baseUrl = address;
            // Adds the separator only when it is missing, so an address X and X/ both give
            // X/LorsaliaRAWS.
            if (!address.EndsWith("/"))
                baseUrl = baseUrl + "/";
            baseUrl = baseUrl + "LorsaliaRAWS";
            return baseUrl;
        }

        public static string MakeAdminActionUrl(string address, string actionName, string parameterName1 = "",
            string parameterValue1 = "", string parameterName2 = "", string parameterValue2 = "")
        {
            return MakeAdminUrl(address, actionName, "action", parameterName1, parameterValue1, parameterName2,
                parameterValue2);
        }

        public static string MakeAdminDataUrl(string address, string actionName, string parameterName1 = "",
            string parameterValue1 = "", string parameterName2 = "", string parameterValue2 = "")
        {
            return MakeAdminUrl(address, actionName, "data", parameterName1, parameterValue1, parameterName2,
                parameterValue2);
        }

        /// <summary>
        /// Produces base/actionType/actionName?requestVersion=1, followed by any named parameters.
        /// For example, MakeAdminDataUrl(X, "GetConfiguration", "remoteHostId", "h 1") gives
        /// X/LorsaliaRAWS/data/GetConfiguration?requestVersion=1&amp;remoteHostId=h%201.
        /// </summary>
        public static string MakeAdminUrl(string address, string actionName, string actionType, string parameterName1 = "",
            string parameterValue1 = "", string parameterName2 = "", string parameterValue2 = "")
        {
            var baseUrl = BaseURL(address);

            string result;
            // A parameter is included only when its name is non-empty. Values are escaped with
            // Uri.EscapeDataString, but names are not. A null value with a non-empty name throws
            // ArgumentNullException.
            if (!string.IsNullOrEmpty(parameterName1) || !string.IsNullOrEmpty(parameterName2))
            {
                if (!string.IsNullOrEmpty(parameterName1) && !string.IsNullOrEmpty(parameterName2))
                    result = string.Format("{0}/{1}/{2}?requestVersion=1&{3}={4}&{5}={6}", baseUrl, actionType, actionName,
                    parameterName1, Uri.EscapeDataString(parameterValue1), parameterName2, Uri.EscapeDataString(parameterValue2));
                else if (!string.IsNullOrEmpty(parameterName1))
                    result = string.Format("{0}/{1}/{2}?requestVersion=1&{3}={4}", baseUrl, actionType, actionName,
                        parameterName1, Uri.EscapeDataString(parameterValue1));
                else
                    result = string.Format("{0}/{1}/{2}?requestVersion=1&{3}={4}", baseUrl, actionType, actionName,
                        parameterName2, Uri.EscapeDataString(parameterValue2));
            }
            else
            {
                result = string.Format("{0}/{1}/{2}?requestVersion=1", baseUrl, actionType, actionName);
            }

            return result;
        }

        /// <summary>
        /// PUT request with body as JSON
        /// </summary>
        public static string PutJsonRequest(string resourceUrl, CookieContainer cookieContainer, string parsedContent, string contentType)
        {
            return JsonRequest(resourceUrl, "PUT", cookieContainer, parsedContent, contentType);
        }

        /// <summary>
        /// POST request with body as JSON
        /// </summary>
        public static string PostJsonRequest(string resourceUrl, CookieContainer cookieContainer, string parsedContent, string contentType)
        {
            return JsonRequest(resourceUrl, "POST", cookieContainer, parsedContent, contentType);
        }

        /// <summary>
        /// POST/PUT request with body as JSON
        /// </summary>
        public static string JsonRequest(string resourceUrl, string method, CookieContainer cookieContainer, string parsedContent, string contentType)
        {
            // Returns whatever NetworkUtilities.RequestSync returns. The request is sent
            // synchronously.
            return NetworkUtilities.RequestSync(resourceUrl, method, cookieContainer, parsedContent, contentType);
        }
    }
}
