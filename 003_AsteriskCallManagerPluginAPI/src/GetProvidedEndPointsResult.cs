/*
 * Carries the servers and phones returned by an endpoint query; the two-list constructor keeps the
 * given lists as references, while the empty constructor starts with empty lists.
 */
using System.Collections.Generic;

namespace AsteriskCallManagerPluginAPI
{
	public class GetProvidedEndPointsResult : Result
	{
		public List<AMIServer> Servers { get; private set; }

		public List<Phone> Phones { get; private set; }

		public GetProvidedEndPointsResult(List<AMIServer> servers, List<Phone> phones)
		{
			Servers = servers;
			Phones = phones;
		}

		public GetProvidedEndPointsResult()
		{
			Servers = new List<AMIServer>();

			Phones = new List<Phone>();
		}
	}
}
