/*
 * Carries the servers and phones a plugin supplies. The list constructor marks the result
 * successful, while the parameterless one marks failure and leaves both lists null.
 */
using System.Collections.Generic;

namespace AsteriskCallManagerPluginAPI
{
    public class GetProvidedEndPointsResult : Result
    {
        public GetProvidedEndPointsResult(List<AMIServer> servers, List<Phone> phones) : base(true)
        {
            Servers = servers;
            Phones = phones;
        }

        public GetProvidedEndPointsResult() : base(false) { }

        public List<AMIServer> Servers { get; }
        public List<Phone> Phones { get; }
    }
}
