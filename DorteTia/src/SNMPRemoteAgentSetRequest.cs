/*
 * Sends its objects in a SetRequest PDU, the only type for which Execute encodes each object's
 * value; all else comes from SNMPRequest. Disposal runs an empty local hook, then the base
 * disposal.
 */
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using DorteTia;
using Microsoft.VisualC;

namespace DorteTia
{
    // Remote Agent SetRequest
    public class SNMPRemoteAgentSetRequest : SNMPRequest
    {
        /// <summary>
        /// Its objects go out with their values in a SetRequest PDU.
        /// </summary>
        public SNMPRemoteAgentSetRequest(List<SNMPObject> objects, SNMPRemoteAgent remoteAgent) :
            base(SNMPManager.SNMP_PDU_SET, objects, remoteAgent)
        {
        }

        void OnDispose()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                // The base disposal runs in the finally even if the hook throws.
                try {
                    OnDispose();
                }
                finally {
                    base.Dispose(true);
                }
            }
            else {
                base.Dispose(false);
            }
        }
    }
}
