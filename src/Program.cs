using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
namespace NetWork{
	class Program
	{
		static void Main(string[] work)
		{
			try
			{
				byte[] SendMessage;
				byte[] GetSize=new byte[100];
				if(work[0].ToUpper()=="HELP")
				{
					Console.WriteLine("使用方法:");
					Console.WriteLine("NetWork [Value] <IP> <Port> <Text>...");
				}
				if(work[0].ToUpper()=="SEND")
				{//发送,例如NetWork send 127.0.0.1 8888 Hello
					System.Net.IPHostEntry IPE=System.Net.Dns.GetHostByName(work[1]);
					System.Net.Sockets.Socket socket=new System.Net.Sockets.Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);//创建Socket
					socket.Connect(IPE.AddressList[0].ToString(),int.Parse(work[2]));
					// The length is the UTF-8 byte count, not the character count, so the receiver can use it
					// as a byte total. For example, "Hello" sends "5".
					// A newline follows, so the receiver finds where the length ends even when the text comes with it.
					SendMessage=System.Text.Encoding.ASCII.GetBytes(System.Text.Encoding.UTF8.GetByteCount(work[3])+"\n");
					socket.Send(SendMessage);
					Thread.Sleep(100);
					SendMessage=System.Text.Encoding.UTF8.GetBytes(work[3]);
					socket.Send(SendMessage);
					socket.Shutdown(SocketShutdown.Both);
					Thread.Sleep(10);
					socket.Close();
				}
				if(work[0].ToUpper()=="GET")
				{//接收,例如NetWork get 127.0.0.1 8888
					System.Net.Sockets.Socket listener=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);//创建Socket
					System.Net.IPEndPoint localEndPoint=new IPEndPoint(System.Net.IPAddress.Parse(work[1]),int.Parse(work[2]));//创建一个本地地址
					listener.Bind(localEndPoint);//绑定这个地址
					listener.Listen(0);
					Socket client=listener.Accept();
					int n=0;
					while(client.Receive(GetSize,n,1,SocketFlags.None)==1&&GetSize[n]!='\n')
						n++;//逐字节读取长度,直到换行
					int size=int.Parse(System.Text.Encoding.Default.GetString(GetSize));
					// A negative length ends up in the catch below.
					if(size<0)
						throw new OverflowException();
					System.IO.MemoryStream received=new System.IO.MemoryStream();
					byte[] buffer=new byte[client.ReceiveBufferSize];
					while(received.Length<size)
					{//按实际收到的数据逐块读取
						// Never ask for more than the bytes still missing, so reading stops
						// exactly at size.
						int count=client.Receive(buffer,0,(int)Math.Min(buffer.Length,size-received.Length),SocketFlags.None);
						// Zero means the peer closed early; what arrived so far is printed.
						if(count==0)
							break;
						received.Write(buffer,0,count);
					}
					SendMessage=received.ToArray();
					Console.WriteLine(System.Text.Encoding.Default.GetString(SendMessage));
					client.Close();
					listener.Close();
				}
			}
			catch(Exception e)
			{
				Console.WriteLine("未知错误");
				Console.Error.WriteLine(e.Message);
				Environment.ExitCode=1;
			}
		}
	}
}
