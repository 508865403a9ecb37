using Newtonsoft.Json;
using System;

namespace BelvaNex.Forex.QuatezaGateway
{
    /// <summary>
    /// Interface for WebAPI dynamic client.
    /// </summary>
    public interface IWebAPIConsumer
    {
        /// <summary>
        /// Url of WebAPI.
        /// </summary>
        String Url { get; set; }

        /// <summary>
        /// Sends a GET request to controller with controllerAction URL with specified parameters.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        T Get<T>(String controller, String controllertAction, Action<T> deserializeAction = null, params String[] param) where T : new();
    }
}
