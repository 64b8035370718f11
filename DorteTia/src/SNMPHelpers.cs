/*
 * Runs one-off SNMP get, walk and set calls against one host. Each call sets the shared tracer
 * flag and opens an agent that creates and owns its own session. It sends a request, waits up to
 * the given timeout in milliseconds, and copies the results out before the request and the agent
 * are disposed. Walk repeats GetNext steps from the last OID returned until an error, a stop
 * check, maxResults or the overall time limit ends it.
 */
using System;
using System.Collections.Generic;

namespace DorteTia {
    public class SNMPHelpers
    {
        public SNMPHelpers() { }

        public static uint NTOHL(uint netlong)
        {
            return WinSnmpNative.ntohl(netlong);
        }

        public static uint HTONL(uint hostlong)
        {
            return WinSnmpNative.htonl(hostlong);
        }
        public static List<SNMPObject> Get(List<string> oids,
                                           string host, string community, int port, bool enableTrace, int tmo)
        {
            SNMPRequest req = null;

            SNMPTracer.GetTracer().Enable(enableTrace);
            // Port 0 leaves the entity's default port, since the agent sets a port only when it is
            // non-zero; the constructor throws SNMPErrorException when the entity or the context
            // cannot be made.
            SNMPRemoteAgent agent = new SNMPRemoteAgent(host, community, (uint)port, null);

            List<SNMPObject> res = new List<SNMPObject>();
            List<SNMPObject> reqobjs = new List<SNMPObject>();

            // There is one object per OID, and all of them go out in a single GetRequest PDU.
            foreach (string oid in oids)
            {
                reqobjs.Add(new SNMPObject(oid));
            }

            try {
                req = new SNMPRemoteAgentGetRequest(reqobjs, null);
                req.Execute(agent);
                req.Wait((uint)tmo);

                // The request state is not checked: whatever results the request holds are
                // returned, possibly none after a timeout or error.
                if (req.GetResultCount() > 0) {
                    res.AddRange(req.Results);
                }
                return res;
            }
            finally {
                // Each request object is freed through its Request back-reference, which the
                // request sets when it takes the object.
                foreach (SNMPObject obj in reqobjs) {
                    obj.Request.Free();
                }
                // The results were copied out, so the request and the agent go here, as in Walk.
                if (req != null) {
                    req.Dispose();
                }
                agent.Dispose();
            }
        }
        public static List<SNMPObject> Walk(string oid,
                                            string host, string community, int port, bool enableTrace,
                                            bool compareEqual, bool compareSmaller,
                                            int tmo, int maxResults, int GlobalTimeout,
                                            out string value)
        {
            List<SNMPObject> reqobjs = null;
            bool cont = true;

            SNMPTracer.GetTracer().Enable(enableTrace);
            SNMPRemoteAgent agent = new SNMPRemoteAgent(host, community, (uint)port, null);

            // resNb is checked before each step, so the total can pass maxResults only by the size
            // of the last batch; a maxResults of 0 or less returns an empty list and leaves value
            // null.
            int resNb = 0;
            string lexOid = oid;

            // Only OIDs longer than three characters get the subtree limit; for "1.3" the walk
            // relies on the other checks alone.
            bool lexLimit = lexOid.Length > 3 && !lexOid.Equals("0.0") && !lexOid.Equals("1.1");
            long ticks = DateTime.Now.Ticks;

            List<SNMPObject> results = null;
            SNMPObject requestObject = null;
            SNMPRequest request = null;
            int i;
            bool hasError = false;
            value = null;
            try {
                results = new List<SNMPObject>();
                while (cont && resNb < maxResults) {
                    requestObject = new SNMPObject(oid);
                    reqobjs = new List<SNMPObject>();
                    reqobjs.Add(requestObject);
                    request = new SNMPRemoteAgentGetNextRequest(reqobjs, null);

                    try {
                        request.Execute(agent);
                        request.Wait((uint)tmo);

                        // Ticks are 100 ns, so dividing by 10000 gives milliseconds: 25,000,000
                        // ticks is 2500 ms, which fails a GlobalTimeout of 2000. The check follows
                        // each wait, so one step can overrun the limit by up to tmo, and the
                        // exception discards the results gathered so far.
                        long elapsed = (DateTime.Now.Ticks - ticks) / 10000;
                        if (elapsed > GlobalTimeout) {
                            throw new System.TimeoutException(string.Format("Global timeout walking on host {0}, oid = {1}, community = {2}, timeout = {3}, port = {4}", host, oid, community, tmo, port));
                        }

                        // Success leaves hasError false, so the result count decides whether the
                        // walk goes on.
                        if (request.Succeeded()) {
                        }
                        else if (request.TimedOut()) {
                            value = "Problem reading next oid\r\n" + request.GetErrorAsString();
                            hasError = true;
                        }
                        else if (request.GetError() == SNMPManager.SNMP_PDU_ERROR_NOSUCHNAME) { // noSuchName => stop walk
                            hasError = true;
                        }
                        else {
                            value = "Problem reading next oid\r\n" + request.GetErrorAsString();
                            hasError = true;
                        }

                        if (!hasError && request.GetResultCount() > 0) {
                            cont = true;
                        }
                        else {
                            cont = false;
                        }
                        i = 0;

                        // Each result's OID becomes the start of the next GetNext, and each
                        // enabled check can only turn cont off; once it is off, the remaining
                        // results are skipped.
                        while (cont && i < request.GetResultCount()) {
                            {
                                oid = request.GetResult(i).OID;

                                if (compareSmaller) {
                                    // compareSmaller stops the walk when the request object's
                                    // CompareOID against the returned OID is not negative;
                                    // compareEqual stops it when that value is zero, as when an
                                    // agent echoes the same OID.
                                    cont = cont & (requestObject.CompareOID(oid) < 0);
                                }
                                if (compareEqual) {
                                    cont = cont & (requestObject.CompareOID(oid) != 0);
                                }
                                if (lexLimit) {
                                    // For lexOid "1.3.6.1.2.1.1", "1.3.6.1.2.1.1.5.0" passes, but
                                    // "1.3.6.1.2.1.10.1" fails because the character after the
                                    // prefix is '0', not '.'.
                                    cont = cont & (oid.Length >= lexOid.Length && oid.Substring(0, lexOid.Length).Equals(lexOid)
                                                   && (oid.Length == lexOid.Length || oid[lexOid.Length] == '.'));
                                }
                                // The agent's host name is stored on the result before the result
                                // is detached from its request.
                                request.GetResult(i)._address = request.GetResult(i).Request._remoteAgent._name;

                                request.GetResult(i).Request = null;
                                var oldRequest = request.GetResult(i).Request;
                                if (oldRequest != null) {
                                    oldRequest.Dispose();
                                }
                            }
                            i = i + 1;
                        }

                        // A batch is kept whole or not at all: if any check failed, none of its
                        // results are added.
                        if (cont) {
                            results.AddRange(request.Results);
                            resNb = resNb + request.Results.Count;
                        }
                    }
                    finally {
                        if (request != null) {
                            request.Dispose();
                        }
                    }
                }
            }
            finally {
                if (agent != null) {
                    agent.Dispose();
                }
                agent = null;
            }
            return results;
        }

        public static List<SNMPObject> Set(string oid, string host, string community, int port, string value, bool enableTrace, int tmo, int type)
        {
            SNMPObject obj = null;
            List<SNMPObject> reqobjs = null;
            SNMPRequest req = null;

            SNMPTracer.GetTracer().Enable(enableTrace);
            SNMPRemoteAgent agent = new SNMPRemoteAgent(host, community, (uint)port, null);

            // Types outside 0 to 11 fall back to 0, so 12 or -1 become 0.
            if ((type > 11) || (type < 0)) {
                type = 0;
            }
            obj = new SNMPObject(oid);

            obj.SetSyntax(type);
            obj.SetValueAsString(value);
            reqobjs = new List<SNMPObject>();
            reqobjs.Add(obj);
            req = new SNMPRemoteAgentSetRequest(reqobjs, null);
            req.Execute(agent);
            req.Wait((uint)tmo);

            if (req.Succeeded()) {
                for (int i = 0; i < req.GetResultCount(); i++) {
                    System.Diagnostics.Debug.WriteLine(req.GetResult(i).GetDisplayInformation());
                }
            }
            else if (req.TimedOut()) {
                System.Diagnostics.Debug.WriteLine("timeout");
            }
            else {
                System.Diagnostics.Debug.WriteLine(req.GetErrorAsString());
            }
            // Results are returned whether the set succeeded, timed out or failed; outcome is only
            // written to debug output. They are copied out before the request and the agent go.
            List<SNMPObject> results = new List<SNMPObject>(req.Results);
            req.Dispose();
            agent.Dispose();
            return results;
        }
    }
}
