/*
 * Checks the SNMP helper calls and a request batch against the local agent on Host:Port, comparing
 * results with the values configured for that agent. Get and Set take OIDs, a community, a port, a
 * flag and a timeout in milliseconds, and Walk also returns a status text through an out
 * parameter. SnmpRulesTests imports the constants here through a static using, so they must stay
 * public.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DorteTia;
using FleetManager.Tests.Service;
using Xunit;

namespace FleetManager.Tests.Snmp
{
    /// <summary>
    /// The SNMP library's public calls against Debian's snmpd standing in for a printer
    /// (stubs/snmpd/snmpd.conf on 127.0.0.1:16161, started by test.sh).
    /// </summary>
    public class SnmpJobsTests
    {
        public const string Host = "127.0.0.1";
        public const int Port = 16161;
        public const string SysDescr = "1.3.6.1.2.1.1.1.0";
        public const string SysContact = "1.3.6.1.2.1.1.4.0";
        public const string SysName = "1.3.6.1.2.1.1.5.0";
        public const string SysUpTime = "1.3.6.1.2.1.1.3.0";

        [Fact]
        public void Get_ReadsSeveralOidsInOneRequest()
        {
            // One request carries all three OIDs, and the next assertion relies on the results
            // coming back in the order they were asked for.
            var results = SNMPHelpers.Get(new List<string> { SysDescr, SysName, SysUpTime }, Host, "public", Port, false, 2000);

            Assert.Equal(new[] { SysDescr, SysName, SysUpTime }, results.Select(r => r.OID));
            Assert.Equal("SNMP agent standing in for a printer", results[0].Value);
            Assert.Equal("printer-standin", results[1].Value);
            // The uptime is parsed as an unsigned number and must be above zero, and its display
            // text names the TIMETICKS syntax.
            Assert.True(uint.Parse(results[2].Value) > 0);
            Assert.StartsWith(SysUpTime + " = TIMETICKS: ", results[2].GetDisplayInformation());
        }

        [Fact]
        public void Walk_TheSystemSubtreeStopsAtItsEnd()
        {
            string value;
            // The last two numbers are the result cap and the overall timeout, as SnmpRulesTests
            // shows; a null status text means the walk ended without an error.
            var results = SNMPHelpers.Walk("1.3.6.1.2.1.1", Host, "public", Port, false, true, true, 2000, 1000, 30000, out value);

            Assert.Null(value);
            Assert.Equal(SysDescr, results.First().OID);
            Assert.All(results, r => Assert.StartsWith("1.3.6.1.2.1.1.", r.OID));
            Assert.Contains(results, r => r.OID == "1.3.6.1.2.1.1.6.0" && r.Value == "Lab");
            for (var i = 1; i < results.Count; i++)
            {
                // Each OID must sort strictly after the one before it, so the walk neither repeats
                // an OID nor goes backwards.
                Assert.True(results[i - 1].CompareOID(results[i].OID) < 0);
            }
        }

        [Fact]
        public void Set_WritesSysContactThatAGetReadsBack()
        {
            // A fresh suffix on each run means the read-back can match only if this run's write
            // reached the agent.
            var contact = "ops-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example";

            // The write community is used, and the last argument 1 sends the value as octets, the
            // syntax the contact string needs.
            var results = SNMPHelpers.Set(SysContact, Host, "private", Port, contact, false, 2000, 1);

            Assert.Equal(contact, results.Single().Value);
            // Reading back through the read-only community proves the value was stored, not just
            // echoed in the set's response.
            Assert.Equal(contact, SNMPHelpers.Get(new List<string> { SysContact }, Host, "public", Port, false, 2000).Single().Value);
        }

        [Fact]
        public void Requests_ABatchIsExecutedAndWaitedForTogether()
        {
            using (var agent = new SNMPRemoteAgent(Host, "public", (uint)Port, null))
            using (var batch = new SNMPRequests())
            {
                batch.Add(new SNMPRemoteAgentGetRequest(new List<SNMPObject> { new SNMPObject(SysName) }, null));
                // GetNext on the parent of SysName returns the first OID after it, which is
                // SysName itself, as asserted below.
                batch.Add(new SNMPRemoteAgentGetNextRequest(new List<SNMPObject> { new SNMPObject("1.3.6.1.2.1.1.5") }, null));

                // Execute only sends the requests, so the batch is still unfinished right after
                // it, and Wait blocks for up to 2000 ms for all of them.
                batch.Execute(agent);
                Assert.False(batch.IsTerminated());
                batch.Wait(2000);

                Assert.True(batch.IsTerminated());
                Assert.True(batch.Get(0).Succeeded() && batch.Get(1).Succeeded());
                Assert.Equal("printer-standin", batch.Get(0).GetResult(0).Value);
                Assert.Equal(SysName, batch.Get(1).GetResult(0).OID);
            }
        }

        [Fact]
        public void Get_NothingAnsweringReturnsAnEmptyListWithinItsTimeout()
        {
            var watch = Stopwatch.StartNew();

            // FreePort gives a port where nothing listens, so the call can only end by timing out;
            // the range allows slack on both sides of the 1000 ms.
            var results = SNMPHelpers.Get(new List<string> { SysDescr }, Host, "public", ServiceFolder.FreePort(), false, 1000);

            Assert.Empty(results);
            Assert.InRange(watch.ElapsedMilliseconds, 900, 3000);
        }

        [Fact]
        public void Walk_WithAWrongCommunityEndsWithItsErrorText()
        {
            string value;
            var results = SNMPHelpers.Walk("1.3.6.1.2.1.1", Host, "wrong", Port, false, true, true, 1000, 100, 30000, out value);

            Assert.Empty(results);
            // The status text holds the walk's own message and the request's error text on two
            // lines joined by CRLF.
            Assert.Equal("Problem reading next oid\r\nNo error", value);
        }
    }
}
