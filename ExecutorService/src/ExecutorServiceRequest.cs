/*
 * Builds the JSON text sent to the executor process: a method name plus a payload holding a type
 * and an input.
 */
using System;
using Newtonsoft.Json;
namespace ExecutorService
{
    /// <summary>
    /// Executor Service Request
    /// method  ... Convert, Terminate
    /// payload ... type, input
    /// </summary>
    internal class ExecutorServiceRequest
    {
        enum MethodType { Convert, Terminate }

        ExecutorServiceRequest(MethodType method, string type, string input)
        {
            // The enum name is written as is, giving "Convert" or "Terminate".
            Method = method.ToString();
            Payload = new PayloadInfo(type, input);
        }

        public static string ConvertRequest(string type, string input)
        {
            // Serializes to {"method":"Convert","payload":{"type":command,"input":path}}, with the
            // command as type and the file path as input.
            return new ExecutorServiceRequest(MethodType.Convert, type, input).ToString();
        }

        public static string TerminateRequest()
        {
            // The payload is still written, with type and input both null.
            return new ExecutorServiceRequest(MethodType.Terminate, null, null).ToString();
        }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("payload")]
        public PayloadInfo Payload { get; set; }

        public override string ToString()
        {
            // Field names come from the JsonProperty attributes, not the property names.
            return JsonConvert.SerializeObject(this);
        }

        public class PayloadInfo
        {
            public PayloadInfo(string type, string input)
            {
                Type = type;
                Input = input;
            }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("input")]
            public string Input { get; set; }
        }
    }
}
