/*
 * Sends text commands to a log service on a local TCP port, one connection per command. doHrdLog
 * connects to loopback at hrdPort, writes the command as ASCII plus a newline, reads one reply and
 * closes. addQSOtoHrdLog builds a "db add" command and judges the reply; chkHrdLogVersion sends
 * "ver". Failures return as text starting "error: " rather than as exceptions.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace WSJT_X_HrdLogLookup
{
	class logToHRD
	{
		/// <summary>
		/// Loopback port. It stays 0 until set, and until then every connect fails and comes back
		/// as error text.
		/// </summary>
		private int _hrdPort;

		public int hrdPort
		{
			get { return _hrdPort; }
			set { _hrdPort = value; }
		}

		/// <summary>
		/// Builds one "db add {KEY="value" ...}" command and sends it; empty arguments are left
		/// out, but a null argument is not equal to string.Empty and is sent as an empty value.
		/// Values are inserted unescaped, so a double quote inside a value ends that field early.
		/// </summary>
		public bool addQSOtoHrdLog(string call, string time_On_Off, string qso_Date, string my_grid, string grid, string mode, string rst_sent, string rst_rcvd, string band, string freq, string country, string localoperator, string comment, string name)
		{
			string s;

			StringBuilder sb = new StringBuilder();
			sb.Append("db add {");

			if (call != string.Empty)
			{
				sb.Append("CALL="+$"\"");
				sb.Append(call);
				sb.Append($"\"");
			}

			if (time_On_Off != string.Empty)
			{
				// Both times get the same value, so the contact is logged with no duration.
				sb.Append(" TIME_ON="+"\"");
				sb.Append(time_On_Off);
				sb.Append($"\"");
				sb.Append(" TIME_OFF="+"\"");
				sb.Append(time_On_Off);
				sb.Append($"\"");
			}

			if (qso_Date != string.Empty)
			{
				sb.Append(" QSO_DATE="+"\"");
				sb.Append(qso_Date);
				sb.Append($"\"");
			}

			if (my_grid != string.Empty)
			{
				sb.Append(" MY_GRIDSQUARE="+"\"");
				sb.Append(my_grid);
				sb.Append($"\"");
			}

			if (grid != string.Empty)
			{
				sb.Append(" GRIDSQUARE="+"\"");
				sb.Append(grid);
				sb.Append($"\"");
			}

			if (mode != string.Empty)
			{
				sb.Append(" MODE="+"\"");
				sb.Append(mode);
				sb.Append($"\"");
			}

			if (rst_sent != string.Empty)
			{
				sb.Append(" RST_SENT="+"\"");
				sb.Append(rst_sent);
				sb.Append($"\"");
			}

			if (rst_rcvd != string.Empty)
			{
				sb.Append(" RST_RCVD="+"\"");
				sb.Append(rst_rcvd);
				sb.Append($"\"");
			}

			if (band != string.Empty)
			{
				sb.Append(" BAND="+"\"");
				sb.Append(band);
				sb.Append($"\"");
			}

			if (freq != string.Empty)
			{
				sb.Append(" FREQ="+"\"");
				sb.Append(freq);
				sb.Append($"\"");
			}


			if (country != string.Empty)
			{
				sb.Append(" COUNTRY="+"\"");
				sb.Append(country);
				sb.Append($"\"");
			}

			if (localoperator != string.Empty)
			{
				sb.Append(" OPERATOR="+"\"");
				sb.Append(localoperator);
				sb.Append($"\"");
			}


			if (comment != string.Empty)
			{
				sb.Append(" COMMENT="+"\"");
				sb.Append(comment);
				sb.Append($"\"");
			}

			if (name != string.Empty)
			{
				sb.Append(" NAME="+"\"");
				sb.Append(name);
				sb.Append($"\"");
			}



			sb.Append("}");
			s = doHrdLog(sb.ToString());

			// A reply counts as success when it holds no lower-case "error" and is not blank.
			// doHrdLog's own failures start with "error: ", so a failed connection gives false.
			if (s.IndexOf("error") < 0 	&& s.Trim() != string.Empty)
			{
				return true;
			}
			return false;
		}


		public string chkHrdLogVersion()
		{
			string s;
			s = doHrdLog("ver");
			// Keeps the text before the first carriage return. A reply without one, such as an
			// "error: ..." text, is returned whole.
			return s.Split('\r')[0];
		}

		private string doHrdLog(string inputData)
		{
			try
			{
				using (TcpClient sender = new TcpClient())
				{
					sender.Connect(new IPEndPoint(IPAddress.Loopback, _hrdPort));
					byte[] data = Encoding.ASCII.GetBytes(inputData + Environment.NewLine);

					using (NetworkStream stream = sender.GetStream())
					{
						stream.Write(data, 0, data.Length);
						data = new Byte[256];
						String responseData = String.Empty;

						// A single Read of at most 256 bytes, so a longer or split reply is cut at
						// what arrived first. Zero bytes read gives an empty string.
						Int32 bytes = stream.Read(data, 0, data.Length);

						responseData = Encoding.ASCII.GetString(data, 0, bytes);
						return responseData;
					}
				}
			}
			catch (Exception ex)
			{
				return "error: " + ex.Message;
			}
		}
	}
}
