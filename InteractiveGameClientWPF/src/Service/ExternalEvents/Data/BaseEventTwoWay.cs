/*
 * Generic holder for an event payload of type T. Subclasses either set the protected data field
 * directly or fill it from a JSON string through InitFromJSON, and ToJSON turns the payload back
 * into JSON.
 */
using HelperIO;
using Newtonsoft.Json;
using System;

namespace InteractiveGameClientWPF.Service.ExternalEvents.Data
{
    class BaseEventTwoWay<T> where T : class
    {
        protected T data;

        public T EventData
        {
            get 
            {
                return data;
            }
        }

        public string ToJSON() 
        {
            if(data != null) 
            {
                return JsonConvert.SerializeObject(data);
            }
            // An unset payload gives an empty string, not the JSON literal null.
            return "";
        }

        protected void InitFromJSON(string data) 
        {
            try
            {
                this.data = JsonConvert.DeserializeObject<T>(data);
            }
            catch(Exception ex) 
            {
                HelperLog.LogWithConsole(string.Format("BaseEventTwoWay->InitFromJSON error: {0} for type {1} and data {2}", ex, nameof(T), data));
            }
        }
    }
}
