/*
 * Holds a list of SNMP remote agents built from name, community, port and session values and hands
 * them out by index. Clear disposes each non-null agent before emptying the list. Dispose goes
 * through Clear, so disposing the collection also disposes every agent it holds.
 * GetDisplayInformation joins each agent's own display text into one bracketed line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
namespace DorteTia
{
    public class SNMPRemoteAgents : IDisposable
    {
        internal List<SNMPRemoteAgent> _agents;

        public SNMPRemoteAgents()
        { 
            _agents=new System.Collections.Generic.List<SNMPRemoteAgent>();
        }
        /// <summary>
        /// Only empties the list and does not dispose the agents; Clear disposes them.
        /// </summary>
        private void InternalCtor()
        {
            _agents.Clear();
        }
        public void Add(String name, String community, uint port, SNMPSession session)
        {
            _agents.Add(new SNMPRemoteAgent(name, community, port, session));
        }
        
        public int Count()
        {
            return _agents.Count;
        }

        /// <summary>
        /// Uses the list indexer, so an index outside 0 to Count()-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SNMPRemoteAgent Get(int i)
        {
            return _agents[i];
        }

        public void Clear()
        {
            foreach (SNMPRemoteAgent remoteAgent in _agents)
            {
                if (null != remoteAgent)
                {
                    remoteAgent.Dispose();
                }
            }
            _agents.Clear();
        }

        public String GetDisplayInformation()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Remote Agents: [");
            bool first = true;
            String separator;
            // The first agent gets no separator, so agents A and B give "Remote Agents: [A, B]"
            // and an empty list gives "Remote Agents: []".
            foreach (SNMPRemoteAgent remoteAgent in _agents) 
            {
                if(first)
                    separator="";
                else
                    separator=", ";
                first = false;
                sb.Append(separator).Append(remoteAgent.GetDisplayInformation());
            }
            return sb.Append("]").ToString();
        }

        protected virtual void Dispose(bool disposing)
        {

            if (disposing)
            {
                // Free your managed resources.
                Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
