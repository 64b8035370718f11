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
        /// 163 is the SetRequest PDU type.
        /// </summary>
        public SNMPRemoteAgentSetRequest(List<SNMPObject> objects, SNMPRemoteAgent remoteAgent) :
            base(163, objects, remoteAgent)
        {
        }

        void OnDispose()
        {
        }

        /// <summary>
        /// Base disposal runs in finally so native handles are released even if this level throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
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
