/*
 * Runs the NetWork program's entry point in this process and checks what it writes to the console.
 * Get starts the "get" command on a free loopback port in the background, waits until it listens,
 * then lets a client send to it. Raw sends bytes in separate, paced writes so the tests can
 * control how data is split across receives.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
namespace NetWork.Tests{
	public class ProgramTests
	{
		static readonly MethodInfo Start=Assembly.Load("NetWork").EntryPoint;
		static readonly string N=Environment.NewLine;
		static void Run(params string[] work)
		{
			Start.Invoke(null,new object[]{work});
		}
		static StringWriter Capture()
		{
			StringWriter o=new StringWriter();
			Console.SetOut(o);
			return o;
		}
		// Starts get on a free loopback port, waits until it listens, then lets the client talk to it.
		static string Get(Action<string> client)
		{
			// Binding port 0 makes the system pick a free port, which is released again so "get"
			// can bind it.
			TcpListener free=new TcpListener(IPAddress.Loopback,0);
			free.Start();
			int port=((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			StringWriter o=Capture();
			Task get=Task.Run(()=>Run("get","127.0.0.1",port.ToString()));
			// The completion check ends the wait if "get" exits without ever listening.
			while(!get.IsCompleted&&!IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e=>e.Port==port))
				Thread.Sleep(10);
			client(port.ToString());
			Assert.True(get.Wait(5000));
			return o.ToString();
		}
		static void Raw(string port,params string[] parts)
		{
			using Socket s=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
			s.Connect(IPAddress.Loopback,int.Parse(port));
			foreach(string p in parts)
			{
				s.Send(Encoding.ASCII.GetBytes(p));
				// The pause makes each part likely to arrive as its own receive.
				Thread.Sleep(100);
			}
		}
		[Fact]
		public void HelpPrintsUsage()
		{
			StringWriter o=Capture();
			// Mixed case shows that the command name is matched without regard to case.
			Run("HeLp");
			Assert.StartsWith("使用方法:"+N,o.ToString());
		}
		[Fact]
		public void GetPrintsWhatSendSends()
		{
			Assert.Equal("Hello 世界"+N,Get(p=>Run("send","127.0.0.1",p,"Hello 世界")));
			// The length's digits split across receives, and the text in the same receive as its end.
			Assert.Equal("Hello world"+N,Get(p=>Raw(p,"1","1\nHello world")));
		}
		[Fact]
		public void Errors()
		{
			Assert.Equal("未知错误"+N,Get(p=>Raw(p,"-1")));
			// Ten bytes are announced, but only three arrive before the connection closes, and
			// those three are printed.
			Assert.Equal("abc"+N,Get(p=>Raw(p,"10\n","abc")));
			StringWriter o=Capture();
			Run();
			Assert.Equal("未知错误"+N,o.ToString());
		}
	}
}
