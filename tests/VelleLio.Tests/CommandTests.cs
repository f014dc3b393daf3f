using System.Collections.Generic;
using Xunit;

namespace VelleLio.Tests
{
    public class CommandTests
    {
        [Fact]
        public void GetGroupDataPagesTheServerList()
        {
            List<SrvInfo> servers = new List<SrvInfo>();
            for (int i = 1; i <= 5; i++)
            {
                servers.Add(new SrvInfo { srvid = i.ToString() });
            }
            List<GroupData> groups = Command.GetGroupData(servers, new SrvList(), 2);
            Assert.Equal(new[] { "1-2", "3-4", "5-6" }, groups.ConvertAll(g => g.name));
            Assert.Equal(new[] { 2, 2, 1 }, groups.ConvertAll(g => g.serverList.Count));
        }
    }
}
