using Xunit;
namespace Tests { public class SmokeTmp { [Fact] public void Make() { var p = new IxbeTo.PortTalk(); Assert.Equal(0u, p.GetNumberOfPorts(2)); Assert.Equal("Error", p.GetPortName(2,0)); } } }
