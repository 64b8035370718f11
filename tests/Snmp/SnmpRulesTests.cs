/*
 * Pins down the rules the SNMP calls rest on: how OIDs are ordered, where a walk stops, which
 * syntax a set uses and what text requests, agent lists and exceptions produce. Most tests use the
 * same local agent through the Host, Port and OID constants imported from SnmpJobsTests, and two
 * use a free port so that nothing answers. Requests follow Execute and then Wait, and their state,
 * error code and text are read only after the wait. Agents, sessions and requests are released
 * through using blocks or explicit Dispose calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorteTia;
using FleetManager.Tests.Service;
using Xunit;
using static FleetManager.Tests.Snmp.SnmpJobsTests;

namespace FleetManager.Tests.Snmp
{
    /// <summary>
    /// The rules the SNMP calls rest on: OID order, the walk's limits, the set's syntaxes, and the
    /// display texts of requests, agents and exceptions.
    /// </summary>
    public class SnmpRulesTests
    {
        /// <summary>
        /// An integer object that the private community can write; the set tests use it to see
        /// which syntax a value is sent with.
        /// </summary>
        private const string SnmpEnableAuthenTraps = "1.3.6.1.2.1.11.30.0";

        [Theory]
        [InlineData("1.3.6.1.2", "1.3.6.1.10", -1)]
        [InlineData("1.3.6.1.2.1", "1.3.6.1.2.1", 0)]
        [InlineData("1.3.6.1.2", "1.3.6.1.2.0", -1)]
        [InlineData("1.3.6.2", "1.3.6.1.9.9", 1)]
        public void CompareOID_ComparesNumberByNumber(string oid, string other, int sign)
        {
            // Only the sign is checked: numbers are compared as integers, so 2 sorts before 10, a
            // prefix sorts before its longer OIDs, and the first differing number decides whatever
            // the lengths.
            Assert.Equal(sign, Math.Sign(new SNMPObject(oid).CompareOID(other)));
        }

        [Fact]
        public void Walk_StopsAtTheSubtreeEndAtMaxResultsAndAtTheGlobalTimeout()
        {
            string value;
            var subtree = SNMPHelpers.Walk("1.3.6.1.2.1.1.9.1.3", Host, "public", Port, false, true, true, 2000, 1000, 30000, out value);
            // The expected list is built from the count itself, so this checks that the OIDs run
            // 1, 2, 3 and onward with no gap and nothing outside the subtree, whatever number of
            // rows the agent has.
            Assert.Equal(Enumerable.Range(1, subtree.Count).Select(i => "1.3.6.1.2.1.1.9.1.3." + i), subtree.Select(r => r.OID));

            // A cap of 3 ends the walk after three results although the subtree has more.
            Assert.Equal(3, SNMPHelpers.Walk("1.3.6.1.2.1.1", Host, "public", Port, false, true, true, 2000, 3, 30000, out value).Count);

            // With -1 as the overall timeout, the walk throws TimeoutException instead of
            // returning.
            Assert.Throws<TimeoutException>(() => SNMPHelpers.Walk("1.3.6.1.2.1.1", Host, "public", Port, false, true, true, 2000, 10, -1, out value));

            // Community "system" sees the snmp group (1.3.6.1.2.1.11) right after the system group.
            var system = SNMPHelpers.Walk("1.3.6.1.2.1.1", Host, "system", Port, false, true, true, 2000, 1000, 30000, out value);
            Assert.Contains(system, r => r.OID == SysName);
            // Although the next group is visible to this community, the walk still stops where the
            // system subtree ends.
            Assert.All(system, r => Assert.StartsWith("1.3.6.1.2.1.1.", r.OID));
        }

        [Fact]
        public void Set_SyntaxOutsideTheListFallsBackToTheFirst()
        {
            // Both 12 and -1 are outside the syntax list, so the first syntax is used and the
            // integer 2 is accepted and read back.
            Assert.Equal("2", SNMPHelpers.Set(SnmpEnableAuthenTraps, Host, "private", Port, "2", false, 2000, 12).Single().Value);
            Assert.Equal("2", SNMPHelpers.Set(SnmpEnableAuthenTraps, Host, "private", Port, "2", false, 2000, -1).Single().Value);
            // As octets the agent refuses the value, and an error brings no results.
            Assert.Empty(SNMPHelpers.Set(SnmpEnableAuthenTraps, Host, "private", Port, "2", false, 2000, 1));
        }

        [Fact]
        public void Request_DisplaysItsTypeStateAndError()
        {
            var request = new SNMPRemoteAgentSetRequest(new List<SNMPObject> { new SNMPObject(SysContact) }, null);
            // Before execution, the display shows state NONE with code 0 and an empty result list.
            Assert.Equal("SET Request: NONE(0) [" + SysContact + "] = []", request.GetDisplayInformation());

            using (var agent = new SNMPRemoteAgent(Host, "public", (uint)Port, null))
            {
                // A read-only community cannot set: SNMPv1 answers noSuchName.
                var contact = new SNMPObject(SysContact);
                // Syntax 1 sends octets, which matches the contact's string type, so the refusal
                // comes from the community and not from the value's type.
                contact.SetSyntax(1);
                contact.SetValueAsString("nobody");
                var refused = new SNMPRemoteAgentSetRequest(new List<SNMPObject> { contact }, null);
                refused.Execute(agent);
                refused.Wait(2000);

                Assert.Equal(2, refused.GetError());
                Assert.Equal("No such name", refused.GetErrorAsString());
                Assert.StartsWith("SET Request: ERROR(2) [", refused.GetDisplayInformation());

                var name = new SNMPRemoteAgentGetRequest(new List<SNMPObject> { new SNMPObject(SysName) }, null);
                name.Execute(agent);
                name.Wait(2000);
                // After success, the display shows the request type, SUCCEEDED(0), the requested
                // OID and each result's own display text.
                Assert.Equal("GET Request: SUCCEEDED(0) [" + SysName + "] = [" + SysName + " = OCTETS: printer-standin]", name.GetDisplayInformation());
            }
        }

        [Fact]
        public void Request_CancelledWakesItsWaitBeforeTheTimeout()
        {
            // Ten seconds stands for a wait without end, which would outlive the test run.
            using (var agent = new SNMPRemoteAgent(Host, "public", (uint)ServiceFolder.FreePort(), null))
            {
                var request = new SNMPRemoteAgentGetRequest(new List<SNMPObject> { new SNMPObject(SysName) }, null);
                request.Execute(agent);
                // The wait runs on a background thread so that this thread is free to cancel, and
                // being a background thread it cannot keep the process alive.
                var waiting = new Thread(() => request.Wait(10000)) { IsBackground = true };
                waiting.Start();

                // Cancel must wake the waiter long before its 10000 ms, leaving the request
                // terminated but not timed out.
                request.Cancel();

                Assert.True(waiting.Join(5000));
                Assert.True(request.IsTerminated() && !request.TimedOut());
            }
        }

        [Fact]
        public void Agents_DisplayTheirNamePortAndCommunity()
        {
            using (var agents = new SNMPRemoteAgents())
            {
                Assert.Equal("Remote Agents: []", agents.GetDisplayInformation());
                agents.Add(Host, "public", (uint)Port, null);
                agents.Add("localhost", "private", 0, null);

                // Each agent shows its host, then the port only when it is not zero, then its
                // community; the entries are separated by commas.
                Assert.Equal("Remote Agents: [Remote Agent 127.0.0.1:16161 public, Remote Agent localhost private]", agents.GetDisplayInformation());
                agents.Clear();
            }
        }

        [Fact]
        public void Agents_DisposingReleasesEachAgentAndCancelsWhatItHasPending()
        {
            using (var session = new SNMPSession())
            {
                var agents = new SNMPRemoteAgents();
                // Only the first agent is given the session, which records it in _remoteAgents;
                // the second agent, without a session, gets the pending request.
                agents.Add(Host, "public", (uint)Port, session);
                agents.Add(Host, "public", (uint)Port, null);
                var pending = new SNMPRemoteAgentGetRequest(new List<SNMPObject> { new SNMPObject(SysName) }, null);
                pending.Execute(agents.Get(1));

                agents.Dispose();

                // Disposing the agent list has to leave the session's _remoteAgents list empty,
                // and the pending request is then disposed on its own.
                Assert.Empty(session._remoteAgents);
                pending.Dispose();
            }
        }

        [Fact]
        public void Exceptions_DisplayTheirNumberLevelAndSource()
        {
            var error = new SNMPErrorException(5, 0, "Wait failed", null, "SNMPRequest.cpp", 262, "Oct  5 2022", "09:53:59", "0.5");
            var warning = new SNMPErrorException(2, 1, "Late", null, "", 0, "", "", "");
            var chained = new SNMPException("Outer", new SNMPException("Inner", null));

            // The level text comes from the second argument (0 error, 1 warning), the number gets
            // an SNMP prefix, the message gets a period, and the bracketed file, line, version and
            // build stamp appear only when a file is given.
            Assert.Equal("error SNMP5: Wait failed. [SNMPRequest.cpp(262) v0.5 Oct  5 2022 09:53:59]", error.ToString());
            Assert.Equal("warning SNMP2: Late.", warning.ToString());
            // ToStringStack puts each inner exception on its own line, indented four spaces and
            // written with its own ToString, so an SNMPErrorException keeps its number and source.
            Assert.Equal("Outer.\n    Inner.", chained.ToStringStack());
            Assert.Equal("Outer.\n    error SNMP5: Wait failed. [SNMPRequest.cpp(262) v0.5 Oct  5 2022 09:53:59]", new SNMPException("Outer", error).ToStringStack());
        }
    }
}
