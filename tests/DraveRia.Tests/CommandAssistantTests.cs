using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NSSModel;
using PeerMedia;
using Xunit;

namespace DraveRia.Tests
{
    // NSSServer and NSSJoiner issue their commands and jobs through PBCCommandAssistant. A command
    // or job the engine does not take must come back as failed (-10) at once, never wait for an
    // answer that cannot come.
    public class CommandAssistantTests
    {
        const int ResultFailed = -10;

        static int Within5s(Func<int> issue)
        {
            Task<int> task = Task.Run(issue);
            Assert.True(task.Wait(TimeSpan.FromSeconds(5)), "the call waited for an answer");
            return task.Result;
        }

        [Fact]
        public void CommandThePeerRefusesFails()
        {
            PBCCommandAssistant assistant = new PBCCommandAssistant();
            PMPBCManaged peer = new PMPBCManaged();
            PBCReturnHandler onList = (inData, outData) => { };

            Assert.Equal(ResultFailed, Within5s(() => assistant.IssueTo(peer, "GetJoinerList", new Dictionary<string, object>(), onList, 0, true, false)));
            Assert.Equal(ResultFailed, Within5s(() => assistant.IssueTo(peer, "SetAdminPassword", new Dictionary<string, object>(), 0, true, true)));
        }

        [Fact]
        public void JobThePeerRefusesFailsAndGivesNoJob()
        {
            PBCCommandAssistant assistant = new PBCCommandAssistant();
            PMPBCManaged peer = new PMPBCManaged();
            PMJobManaged job = null;

            Assert.Equal(ResultFailed, Within5s(() => assistant.IssueJobTo(peer, "NS_CMD_Transfer", new Dictionary<string, object>(), ref job, true, false, 20)));
            Assert.Equal(ResultFailed, Within5s(() => assistant.IssueJobTo(peer, "NSS_CMD_StopFeature", new Dictionary<string, object>(), ref job, true, false)));
            Assert.Null(job);
        }

        [Fact]
        public void NoPeerFails()
        {
            PBCCommandAssistant assistant = new PBCCommandAssistant();
            PMJobManaged job = null;

            Assert.Equal(ResultFailed, assistant.IssueTo(null, "SetAdminPassword", null, 0, false, false));
            Assert.Equal(ResultFailed, assistant.IssueTo(null, "GetJoinerList", null, null, 0, false, false));
            Assert.Equal(ResultFailed, assistant.IssueJobTo(null, "NSS_CMD_StopFeature", null, ref job, false, false));
            Assert.Equal(ResultFailed, assistant.IssueJobTo(null, "NS_CMD_Transfer", null, ref job, false, false, 20));
        }
    }
}
