using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using DorteTia;
using Microsoft.VisualC;

namespace DorteTia
{
    // Remote Agent GetNextRequest
    public class SNMPRemoteAgentGetNextRequest : SNMPRequest
    {
        /// <summary>
        /// 161 is the GetNextRequest PDU type used by walks.
        /// </summary>
        public SNMPRemoteAgentGetNextRequest(List<SNMPObject> objects, SNMPRemoteAgent remoteAgent) :
            base(161, objects, remoteAgent)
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
