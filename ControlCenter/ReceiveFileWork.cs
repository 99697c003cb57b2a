/*
 * Receives a batch of files from one TCP client on port 16001 and writes them to disk.
 * StandByToReceiveProject and StandByToReceiveWP each block until a client connects and keep every
 * 32 KB read as a chunk with its byte count. They then walk the chunks using a 32-bit file count
 * followed, per file, by a name length, ASCII name, content length and contents. The project
 * receive writes its first file under App.Path and most others into a Custom folder, while the WP
 * receive writes all files under the web root from GetWWWRoot. Timestamped UTF-8 status text goes
 * back to the client throughout, and the public fields let callers follow progress.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;


namespace ControlCenter
{
	internal class ReceiveFileWork
	{
		#region ReceiveFileWork
		/// <summary>
		/// Status text for callers: the project receive replaces it, while the WP receive and
		/// WriteWeb append to it.
		/// </summary>
		public string sCurMsg = "";
		public bool bReceiveOK = false;
		/// <summary>
		/// Path of the project file, or of the last file written by WriteWeb.
		/// </summary>
		public string sReceiveProjectFile = "";
		/// <summary>
		/// Set by the caller before a WP receive; GetWWWRoot matches it against fixed version
		/// strings, and any other value leaves the web root to the fallback folder.
		/// </summary>
		public string OSver = "";
		#endregion

		private System.Net.IPEndPoint ipEnd;
		private TcpListener server;
		private TcpClient clientSocket;
		private int _filePort = 16001;
		/// <summary>
		/// Raised by GetWWWRoot when it rewrites the web root in the registry; the WP receive then
		/// shows a restart message.
		/// </summary>
		private bool bNeedAlert = false;

		#region StandByToReceiveFile
		public void StandByToReceiveFile()
		{

		}
		#endregion

		#region StandByToReceiveProject
		public void StandByToReceiveProject()
		{
			bNeedAlert = false;
			bReceiveOK = false;
			sCurMsg = "";

			if (server != null)
			{
				server.Stop();
				server = null;
			}

			ipEnd = new IPEndPoint(IPAddress.Any, _filePort);//偵床
			server = new TcpListener(ipEnd);
			server.Start();

			// Blocks until a client connects; the listener is stopped right after, so each call
			// serves exactly one connection.
			clientSocket = server.AcceptTcpClient();
			server.Stop();

			NetworkStream networkStream = clientSocket.GetStream();
			// Parallel lists of each 32 KB buffer and how many of its bytes were filled; parsing
			// uses only the filled count.
			List<byte[]> listByteArray = new List<byte[]>();
			List<int> listNumberOfBytesRead = new List<int>();

			byte[] byteArrayMsg;
			BinaryWriter binaryWriter = null;
			try
			{
				sCurMsg = "準備好接收project資料。";

				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":" + sCurMsg);
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}
				
				if (networkStream.CanRead)
				{
					int nNumberOfBytesRead = 0;
					MemoryStream received = new MemoryStream();

					//readbytes檔案讀寫等還是會拖緩info type來襲的腳步
					do
					{
						byte[] bytes = new byte[32768];
						nNumberOfBytesRead = networkStream.Read(bytes, 0, bytes.Length);
						listByteArray.Add(bytes);
						listNumberOfBytesRead.Add(nNumberOfBytesRead);
						// The same bytes also go into one contiguous stream so IsComplete can
						// check the framing across chunk boundaries.
						received.Write(bytes, 0, nNumberOfBytesRead);
						// The pause lets more data arrive before DataAvailable is checked; reading
						// stops on a zero-byte read from a closed client, which still adds an
						// empty chunk, or once nothing is pending and IsComplete sees the whole
						// batch.
						System.Threading.Thread.Sleep(200);
					} while (nNumberOfBytesRead > 0 && (networkStream.DataAvailable || !IsComplete(received)));
				}

				System.Threading.Thread.Sleep(1000 * 3);
				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":已經完成一個檔案的接收工作，開始處理接收的檔案。");
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}

				// Both target folders are created if missing: App.Path for the project and
				// App.Path\Custom for most other files.
				string diskFilePath = App.Path + "\\";
				if (!System.IO.Directory.Exists(diskFilePath))
					System.IO.Directory.CreateDirectory(diskFilePath);
				string diskFilePathOcx = App.Path + "\\Custom\\";
				if (!System.IO.Directory.Exists(diskFilePathOcx))
					System.IO.Directory.CreateDirectory(diskFilePathOcx);

				// bytesWraped is the read offset inside chunk timesWraped, starting after the
				// 4-byte count.
				int fileCount = BitConverter.ToInt32(listByteArray[0], 0);
				int bytesWraped = 4;
				int timesWraped = 0;

				string diskFile = "";
				for (int i = 0; i < fileCount; i++)
				{
					// Header fields are read from the current chunk at the current offset, so a
					// name length, name and content length must all lie within one chunk.
					int fileNameLength = BitConverter.ToInt32(listByteArray[timesWraped], bytesWraped); bytesWraped += 4;
					String fileName = Encoding.ASCII.GetString(listByteArray[timesWraped], bytesWraped, fileNameLength); bytesWraped += fileNameLength;
					int fileLength = BitConverter.ToInt32(listByteArray[timesWraped], bytesWraped); bytesWraped += 4;

					if (i == 0)
					{
						// The first file is the project; GetPathInside rejects names that leave
						// App.Path.
						diskFile = GetPathInside(diskFilePath, fileName);
						sReceiveProjectFile = diskFile;

						if (System.IO.File.Exists(diskFile))
							System.IO.File.Delete(diskFile);

						sCurMsg = "開始取得project contents。輸出到" + diskFile;
						if (networkStream.CanWrite)
						{
							byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":" + "開始取得project contents。輸出到" + diskFile + "\r\n");
							networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
						}
					}
					else if (fileName.ToLower() == "font.cht")
					{
						// A later file named font.cht in any case goes to App.Path followed
						// directly by the name.
						diskFile = App.Path + fileName;
						if (System.IO.File.Exists(diskFile))
						{
							System.IO.File.Delete(diskFile);
						}

						sCurMsg = "開始取得Screen Font。輸出到" + diskFile;
						if (networkStream.CanWrite)
						{
							byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":" + "開始取得Screen Font。輸出到" + diskFile + "\r\n");
							networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
						}
					}
					else
					{
						// Any other file goes under the Custom folder once GetPathInside confirms
						// the name stays inside it.
						diskFile = GetPathInside(diskFilePathOcx, fileName);
						if (System.IO.File.Exists(diskFile))
							System.IO.File.Delete(diskFile);

						sCurMsg = sCurMsg + "開始取得OCX檔" + diskFile;
						if (networkStream.CanWrite)
						{
							byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":" + "開始取得OCX. 輸出到" + diskFile + "\r\n");
							networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
						}
					}

					// CreateNew throws IOException if the file exists; the delete above clears it,
					// and that exception is caught below.
					FileStream outStream = System.IO.File.Open(diskFile, FileMode.CreateNew);
					binaryWriter = new BinaryWriter(outStream);

					// Contents that run past the chunk's filled bytes: write the rest of this
					// chunk, then reuse bytesWraped as the count still needed, e.g. offset 30,
					// length 50000 and 32768 bytes read writes 32738 now and needs 17262 more.
					if (listNumberOfBytesRead[timesWraped] < bytesWraped + fileLength)
					{
						int nWriteBytes = listNumberOfBytesRead[timesWraped] - bytesWraped;
						binaryWriter.Write(listByteArray[timesWraped], bytesWraped, nWriteBytes);
						timesWraped++;

						bytesWraped = fileLength - nWriteBytes;

						// Whole chunks smaller than the remainder are written and subtracted;
						// afterwards bytesWraped is both the tail length and the offset just past
						// the file in the last chunk.
						while (listNumberOfBytesRead[timesWraped] < bytesWraped)//改成⾏外if若當⾏大於nNumberOfBytesRead[nIndex]
						{//那表⽰⻑部分傳送
							binaryWriter.Write(listByteArray[timesWraped], 0, listNumberOfBytesRead[timesWraped]);
							bytesWraped -= listNumberOfBytesRead[timesWraped];
							timesWraped++;
						}
						binaryWriter.Write(listByteArray[timesWraped], 0, bytesWraped);
						if (bytesWraped == listNumberOfBytesRead[timesWraped])
						{//檔案剛好結束於這一圈的最後一個byte
							bytesWraped = 0;
							timesWraped++;
						}
					}
					else if (listNumberOfBytesRead[timesWraped] == bytesWraped + fileLength)
					{//兩個檔案剛好結束於同一個byte，在下一圈的讀取時
						binaryWriter.Write(listByteArray[timesWraped], bytesWraped, fileLength);
						bytesWraped = 0;
						timesWraped++;
					}
					else
					{
						// Contents end inside the chunk, so the next header starts at the advanced
						// offset.
						binaryWriter.Write(listByteArray[timesWraped], bytesWraped, fileLength);
						bytesWraped += fileLength;
					}

					binaryWriter.Close();
					outStream.Close();

				}

				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":" + "已完成專案及OCX的接收工作。\r\n");
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}
			}
			catch (IOException ex)
			{
				// IO failures, such as a name rejected by GetPathInside, are logged and sent to
				// the client; files already written stay on disk.
				Console.WriteLine("Get File from PC exception:\r\n" + ex.Message);
				System.Diagnostics.Debug.WriteLine("Get File from PC exception:\r\n" + ex.Message);

				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":發生IO錯誤！ 訊息：" + ex.Message);
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}
			}
			catch (Exception ex2)
			{
				// Any other failure, such as a truncated batch pushing a chunk index past the
				// list, is reported the same way.
				Console.WriteLine("Get File from PC exception:\r\n" + ex2.Message);
				System.Diagnostics.Debug.WriteLine("Get File from PC exception:\r\n" + ex2.Message);

				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":發生錯誤！ 訊息：" + ex2.Message);
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}
			}
			finally
			{
				// Closes a writer left open when an exception interrupted a copy.
				if (binaryWriter != null)
					binaryWriter.Close();
			}

			// Set whether or not an error was caught, so it marks that the attempt ended rather
			// than that it succeeded.
			bReceiveOK = true;
			networkStream.Close();
		}
		#endregion

		void SetMTU()
		{
			try
			{
				string subkey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\Tcpip_""IP_ADD""";
				RegistryKey rkParentRegistration = Registry.LocalMachine.OpenSubKey(subkey);

				if (rkParentRegistration != null)
				{
					rkParentRegistration.SetValue("MTU", "535");
				}
			}
			catch (System.Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
		#region StandByToReceiveWP
		public void StandByToReceiveWP()
		{
			bNeedAlert = false;
			bReceiveOK = false;
			// Unlike the project receive, sCurMsg is appended to rather than cleared.
			sCurMsg += "Standby to Receive WP Waiting for Client...\r\n";

			if (server != null)
			{
				server.Stop();
				server = null;
			}
			ipEnd = new IPEndPoint(IPAddress.Any, _filePort);//偵床
			server = new TcpListener(ipEnd);
			server.Start();

			clientSocket = server.AcceptTcpClient();
			server.Stop();

			List<byte[]> listByteArray = new List<byte[]>();
			List<int> listNumberOfBytesRead = new List<int>();

			NetworkStream networkStream = clientSocket.GetStream();

			sCurMsg += "ReceiveFileWork 140time\r\n";
			byte[] byteArrayMsg;
			if (networkStream.CanWrite)
			{
				byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":準備好接收檔案。");
				networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
			}

			if (networkStream.CanRead)
			{
				int nNumberOfBytesRead = 0;
				MemoryStream received = new MemoryStream();

				//readbytes檔案讀寫等還是會拖緩info type來襲的腳步
				do
				{
					byte[] bytes = new byte[32768];
					nNumberOfBytesRead = networkStream.Read(bytes, 0, bytes.Length);
					// Same chunked read and stop rule as the project receive.
					System.Threading.Thread.Sleep(200);
					listByteArray.Add(bytes);
					listNumberOfBytesRead.Add(nNumberOfBytesRead);
					received.Write(bytes, 0, nNumberOfBytesRead);

				} while (nNumberOfBytesRead > 0 && (networkStream.DataAvailable || !IsComplete(received)));

				System.Threading.Thread.Sleep(1000 * 3);
				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":已接收一個檔案，開始取出接收的檔案。");
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}

				// Only extraction is guarded; an exception from the read loop leaves the method
				// with bReceiveOK still false.
				try
				{
					WriteWeb(listByteArray, listNumberOfBytesRead, networkStream);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Get File from PC exception:\r\n" + ex.Message);
					if (networkStream.CanWrite)
					{
						byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":發生錯誤！ 訊息：" + ex.Message);
						networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
					}
				}
			}

			if (bNeedAlert == true)
			{
				// The message box blocks this thread until dismissed, before the final status
				// reaches the client.
				System.Windows.Forms.MessageBox.Show("Web目錄路徑更換過。請重新啟動系統。");
				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":Web目錄路徑更換過。請重新啟動系統。");
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}
			}
			if (networkStream.CanWrite)
			{
				byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":已完成接收檔案工作。\r\n");
				networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
			}
			bReceiveOK = true;
			networkStream.Close();
		}
		#region WriteWeb
		/// <summary>
		/// Cuts the files out of the chunks with the same framing and chunk walk as the project
		/// receive and writes each under the web root, reporting every finished file to the client.
		/// </summary>
		private void WriteWeb(List<byte[]> listByteArray, List<int> listNumberOfBytesRead, NetworkStream networkStream)
		{
			sCurMsg += "WriteWeb...\r\n";
			byte[] byteArrayMsg;
			if (networkStream.CanWrite)
			{
				byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":開始取出接收的檔案。");
				networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
			}

			// GetWWWRoot's registry root is used when found, otherwise the application's Web
			// folder; both end with a backslash, so names are appended directly.
			DirectoryInfo dir = GetWWWRoot();
			if (dir == null)
				dir = new DirectoryInfo(App.Path + @"\twincat\plc\Web\");

			if (!dir.Exists)
				dir.Create();

			int fileCount = BitConverter.ToInt32(listByteArray[0], 0);
			int timesWraped = 0;
			int bytesWraped = 4;

			BinaryWriter binaryWriter = null;
			for (int i = 0; i < fileCount; i++)
			{
				bReceiveOK = false;

				int fileNameLength = BitConverter.ToInt32(listByteArray[timesWraped], bytesWraped); bytesWraped += 4;
				String fileName = Encoding.ASCII.GetString(listByteArray[timesWraped], bytesWraped, fileNameLength); bytesWraped += fileNameLength;

				// Called only for its check: a name resolving outside dir throws IOException; the
				// returned path is unused.
				GetPathInside(dir + "", fileName);

				// A name with backslashes gets its folder part created under dir first, e.g.
				// css\site.css creates dir\css\.
				if (fileName.IndexOf(@"\") > -1)
				{
					string folder = fileName.Substring(0, fileName.LastIndexOf(@"\"));
					string path = fileName.Substring(fileName.LastIndexOf(@"\") + 1, fileName.Length - fileName.LastIndexOf(@"\") - 1);

					DirectoryInfo folderDir = new DirectoryInfo(dir.ToString() + folder + @"\");
					if (!folderDir.Exists) folderDir.Create();

					fileName = folder.ToString() + @"\" + path;
				}

				sReceiveProjectFile = dir + "" + fileName;

				System.Diagnostics.Debug.WriteLine("Write WWW on " + sReceiveProjectFile);

				if (System.IO.File.Exists(sReceiveProjectFile))
					System.IO.File.Delete(sReceiveProjectFile);
				System.Threading.Thread.Sleep(5);//定位檔案所在 不然可能檔案還沒砍掉你就得先寫檔

				int fileLength = BitConverter.ToInt32(listByteArray[timesWraped], bytesWraped); bytesWraped += 4;

				// FileMode.Create overwrites, unlike the CreateNew of the project receive.
				FileStream outStream = System.IO.File.Open(sReceiveProjectFile, FileMode.Create);
				binaryWriter = new BinaryWriter(outStream);

				if (listNumberOfBytesRead[timesWraped] < bytesWraped + fileLength)
				{
					int nWriteBytes = listNumberOfBytesRead[timesWraped] - bytesWraped;
					binaryWriter.Write(listByteArray[timesWraped], bytesWraped, nWriteBytes);
					timesWraped++;

					bytesWraped = fileLength - nWriteBytes;

					while (listNumberOfBytesRead[timesWraped] < bytesWraped)//改成⾏外if若當⾏大於nNumberOfBytesRead[nIndex]
					{//那表⽰⻑部分傳送
						binaryWriter.Write(listByteArray[timesWraped], 0, listNumberOfBytesRead[timesWraped]);
						bytesWraped -= listNumberOfBytesRead[timesWraped];
						timesWraped++;
					}
					binaryWriter.Write(listByteArray[timesWraped], 0, bytesWraped);
					if (bytesWraped == listNumberOfBytesRead[timesWraped])
					{//檔案剛好結束於這一圈的最後一個byte
						bytesWraped = 0;
						timesWraped++;
					}
				}
				else if (listNumberOfBytesRead[timesWraped] == bytesWraped + fileLength)
				{//兩個檔案剛好結束於同一個byte，在下一圈的讀取時
					binaryWriter.Write(listByteArray[timesWraped], bytesWraped, fileLength);
					bytesWraped = 0;
					timesWraped++;
				}
				else
				{
					binaryWriter.Write(listByteArray[timesWraped], bytesWraped, fileLength);
					bytesWraped += fileLength;
				}

				binaryWriter.Close();
				outStream.Close();
				sCurMsg = sCurMsg + "接收完成。輸出到" + sReceiveProjectFile;

				if (networkStream.CanWrite)
				{
					byteArrayMsg = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToLongTimeString() + ":" + "接收完成。輸出到" + sReceiveProjectFile + "\r\n");
					networkStream.Write(byteArrayMsg, 0, byteArrayMsg.Length);
				}
				System.Threading.Thread.Sleep(0);
			}
		}
		#endregion
		#endregion

		#region GetWWWRoot
		/// <summary>
		/// Looks up the web root in the registry according to OSver and returns it with a trailing
		/// backslash; an unlisted version, missing key or any exception gives null.
		/// </summary>
		public DirectoryInfo GetWWWRoot()
		{
			try
			{
				string subkey = "";
				string path = App.Path + @"\twincat\plc\Web\";

				RegistryKey rkParentRegistration = null;
				DirectoryInfo dir = null;

				switch (OSver)
				{
						case ("5.1.2600.2180"):
						subkey = @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters\Virtual Roots";

						rkParentRegistration = Registry.LocalMachine.OpenSubKey(subkey);//read only

						if (rkParentRegistration != null)
						{
							object obj = rkParentRegistration.GetValue("/");
							rkParentRegistration.Close();

							// Text from the first comma on is dropped and a backslash added, e.g.
							// D:\site,x gives D:\site\.
							string sPath = Convert.ToString(obj);
							if (sPath.IndexOf(",") > -1)
								sPath = sPath.Remove(sPath.IndexOf(","), sPath.Length - sPath.IndexOf(","));

							//Ethernet: IIS都能抓到的root Directory比VC顯示的少一層
							if (!((sPath.LastIndexOf(@"\") + 1) == sPath.Length))
								sPath = sPath.Insert(sPath.Length, @"\");

							dir = new DirectoryInfo(sPath);
							return dir;
						}

						break;
						case ("5.1.2600.5512"):
						subkey = @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters\Virtual Roots";

						rkParentRegistration = Registry.LocalMachine.OpenSubKey(subkey);//read only

						if (rkParentRegistration != null)
						{
							object obj = rkParentRegistration.GetValue("/");
							rkParentRegistration.Close();

							string sPath = Convert.ToString(obj);
							if (sPath.IndexOf(",") > -1)
								sPath = sPath.Remove(sPath.IndexOf(","), sPath.Length - sPath.IndexOf(","));

							if (!((sPath.LastIndexOf(@"\") + 1) == sPath.Length))
								sPath = sPath.Insert(sPath.Length, @"\");

							dir = new DirectoryInfo(sPath);
							return dir;
						}
						break;
						case ("5.2.3790.0"):
						break;
						case ("6.0.6002.0"):
						case ("6.0.6001.0"):
						case ("6.0.6000.0"):
						case ("6.0.6001.1"):
						subkey = @"SOFTWARE\Microsoft\InetStp";

						rkParentRegistration = Registry.LocalMachine.OpenSubKey(subkey, true);//write

						if (rkParentRegistration != null)
						{
							object obj = rkParentRegistration.GetValue("PathWWWRoot");
							string sPath = Convert.ToString(obj);

							if (sPath.IndexOf(",") > -1)
								sPath = sPath.Remove(sPath.IndexOf(","), sPath.Length - sPath.IndexOf(","));

							if (!((sPath.LastIndexOf(@"\") + 1) == sPath.Length))
								sPath = sPath.Insert(sPath.Length, @"\");

							// A case-sensitive mismatch rewrites PathWWWRoot to the application's
							// Web folder and raises bNeedAlert, so files still land in that
							// folder.
							if (path != sPath)
							{
								rkParentRegistration.SetValue("PathWWWRoot", path);
								sPath = path;
								bNeedAlert = true;
							}
							rkParentRegistration.Close();
							dir = new DirectoryInfo(sPath);
							
							return dir;
						}
						break;
				}
				return dir;
			}
			catch (System.Security.SecurityException ex)
			{
				Console.WriteLine("Get www Root: " + ex.StackTrace);
				return null;
			}
			catch (ArgumentNullException ex)
			{
				Console.WriteLine("Get www Root: " + ex.StackTrace);
				return null;
			}
			catch (ArgumentException ex)
			{
				Console.WriteLine("Get www Root: " + ex.StackTrace);
				return null;
			}
			catch (PathTooLongException ex)
			{
				Console.WriteLine("Get www Root (PathTooLongException): " + ex.StackTrace);
				return null;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Get www Root: " + ex.StackTrace);
				return null;
			}
		}
		#endregion

		/// <summary>
		/// True when the bytes hold the whole transfer: the file count, then for each file the
		/// name length, the name, the length and the contents.
		/// </summary>
		private static bool IsComplete(MemoryStream received)
		{
			byte[] data = received.GetBuffer();
			long end = received.Length;
			if (end < 4)
				return false;
			long pos = 4;
			int files = BitConverter.ToInt32(data, 0);
			// Each pass skips one length prefix and its payload, two per file, e.g. one file named
			// a.txt with 10 content bytes needs 4 + 4 + 5 + 4 + 10 = 27 bytes.
			for (int i = 0; i < files * 2; i++)
			{//name, then contents
				if (end < pos + 4)
					return false;
				pos += 4 + BitConverter.ToInt32(data, (int)pos);
			}
			return end >= pos;
		}

		private static string GetPathInside(string prefix, string fileName)
		{
			// Appending _ makes GetDirectoryName yield prefix's own folder, e.g. C:\App\Custom\
			// gives root C:\App\Custom\ once the separator is re-added.
			string root = Path.GetDirectoryName(Path.GetFullPath(prefix + "_"));
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			string target = Path.GetFullPath(prefix + fileName);
			// Ignoring case, C:\App\Custom\..\x.ocx resolves to C:\App\x.ocx and is rejected; a
			// name resolving to the folder itself fails the length test.
			if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase) || target.Length <= root.Length)
				throw new IOException("Invalid file name: " + fileName);
			return prefix + fileName;
		}

		/// <summary>
		/// Closes the client socket kept from the last receive; a second call does nothing.
		/// </summary>
		public void Close()
		{
			if (clientSocket != null)
			{
				clientSocket.Close();
				clientSocket = null;
			}
		}
	}
}
