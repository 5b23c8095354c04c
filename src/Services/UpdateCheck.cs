using System;
using System.Text;
using System.Net;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace Essential.Editor.Services
{
	internal class UpdateCheck
	{
		/// <summary>
		/// Runs the check on its own background thread so the network round trip never blocks the
		/// caller nor keeps the program alive. Only a failure to create or start the thread is
		/// caught here.
		/// </summary>
		internal static void CheckUpdated()
		{
			try {
				System.Threading.Thread t = new System.Threading.Thread(PostCheckRequest);
				t.IsBackground = true;
				t.Start();
			} catch { }
		}

        internal static void PostCheckRequest()
		{
			// Every failure is swallowed. On a worker thread, an unhandled exception would
			// otherwise end the whole process.
			try {
				string url = "http://update-server.example/trk/essential/chkupdate.php";
				WebRequest req = WebRequest.Create(url);
				((HttpWebRequest)req).UserAgent = "Essential " + AssemblyFileVersion;
				req.Method = "POST";

				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("Product=Essential&");
				sb.AppendFormat("Version={0}&", Uri.EscapeDataString(AssemblyFileVersion));
				// The UTC time is formatted with the current culture, so its text varies between
				// machines. Each value is URL-encoded as the form content type asks.
				sb.AppendFormat("Timestamp={0}&", Uri.EscapeDataString(DateTime.Now.ToUniversalTime().ToString()));
				sb.AppendFormat("User={0}&", Uri.EscapeDataString(UserId));
				sb.AppendFormat("Hostname={0}", Uri.EscapeDataString(Hostname));
				byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
				req.ContentType = "application/x-www-form-urlencoded";
				// The length counts UTF-8 bytes, not characters; for example "é" adds 2.
				req.ContentLength = bytes.Length;
				using (Stream reqSt = req.GetRequestStream()) {
					reqSt.Write(bytes, 0, bytes.Length);
				}

				// The reply is read to the end and then discarded.
				using (WebResponse resp = req.GetResponse()) {
					using (Stream respSt = resp.GetResponseStream()) {
						using (StreamReader sr = new StreamReader(respSt)) {
							sr.ReadToEnd();
						}
					}
				}
			} catch { }
		}

		internal static string AssemblyFileVersion
		{
			get {
				object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
				// With no attribute, this returns an empty string and an empty Version field is
				// sent.
				if (attrs.Length == 0) return "";
				return ((AssemblyFileVersionAttribute)attrs[0]).Version;
			}
		}

		internal static string UserId {
			get { 
				return WindowsIdentity.GetCurrent().Name;
			}
		}

		internal static string Hostname {
			get { 
				return Dns.GetHostName();
			}
		}

		internal static string Ip {
			get {
				IPAddress[] ips = Dns.GetHostAddresses("");
				return ips[0].ToString();
			}
		}
	}
}
