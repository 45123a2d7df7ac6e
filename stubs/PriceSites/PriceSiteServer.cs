// Stand-in for the four price web sites, which are gone or unreachable: an HTTP server on loopback,
// reached as a proxy, that builds each page the price sources read from a CSV file of prices
// (code,date,open,high,low,close,volume,adjusted).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PriceSites
{
    public class PriceRow
    {
        public string Code;
        public DateTime Date;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public double Volume;
        public double Adjusted;
    }

    public class PriceSiteServer
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly Encoding EucJp = Encoding.GetEncoding("euc-jp");

        private List<PriceRow> _rows;
        private TcpListener _listener;

        public PriceSiteServer(string csvPath)
        {
            _rows = new List<PriceRow>();
            foreach (var line in File.ReadAllLines(csvPath))
            {
                var f = line.Split(',');
                DateTime date;
                // The header line and blank lines are passed over.
                if (f.Length < 8 || !DateTime.TryParseExact(f[1].Trim(), "yyyy-MM-dd", Invariant, DateTimeStyles.None, out date))
                {
                    continue;
                }
                _rows.Add(new PriceRow()
                {
                    Code = f[0].Trim(),
                    Date = date,
                    Open = double.Parse(f[2], Invariant),
                    High = double.Parse(f[3], Invariant),
                    Low = double.Parse(f[4], Invariant),
                    Close = double.Parse(f[5], Invariant),
                    Volume = double.Parse(f[6], Invariant),
                    Adjusted = double.Parse(f[7], Invariant)
                });
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            var thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(x => Serve(client));
                }
            }
            catch (SocketException)
            {
                // Stop() ends the loop.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // A proxy's request line carries the whole address: GET http://host/path?query HTTP/1.1
                var requestLine = reader.ReadLine() ?? "";
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                var parts = requestLine.Split(' ');
                string contentType = "text/plain";
                var body = parts.Length > 1 ? Answer(parts[1], out contentType) : null;
                var status = body != null ? "200 OK" : "404 Not Found";
                if (body == null)
                {
                    contentType = "text/plain";
                    body = Encoding.ASCII.GetBytes("Not Found");
                }
                var header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + contentType
                    + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                stream.Write(header, 0, header.Length);
                stream.Write(body, 0, body.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// The page for an address, or null for an unknown address or code.
        /// </summary>
        public byte[] Answer(string address, out string contentType)
        {
            contentType = "text/html; charset=EUC-JP";
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
            {
                return null;
            }
            var query = uri.Query.TrimStart('?').Split('&').Where(x => x.Contains("="))
                .Select(x => x.Split(new char[] { '=' }, 2))
                .GroupBy(x => x[0]).ToDictionary(x => x.Key, x => Uri.UnescapeDataString(x.First()[1]));
            var path = uri.AbsolutePath;
            string page = null;

            if (uri.Host.EndsWith("infoseek.co.jp") && path == "/MnStock/slast.html")
            {
                page = StockHistory(Rows(query, "qt", "sy", "sm", "sd", "ey", "em", "ed"));
            }
            else if (uri.Host.EndsWith("infoseek.co.jp") && path.StartsWith("/MnStock/") && path.EndsWith("/schart/"))
            {
                page = StockQuote(Latest(path.Split('/')[2]));
            }
            else if (uri.Host.EndsWith("infoseek.co.jp") && path == "/MnForex/fxlast/")
            {
                page = ExchangeHistory(Rows(query, "fx", "sy", "sm", "sd", "ey", "em", "ed"));
            }
            else if (uri.Host.EndsWith("infoseek.co.jp") && path == "/MnForex/fxchart/" && query.ContainsKey("fx"))
            {
                page = ExchangeQuote(Latest(query["fx"]));
            }
            else if (uri.Host == "table.yahoo.co.jp" && path == "/t")
            {
                page = YahooTable(Rows(query, "s", "c", "a", "b", "f", "d", "e"));
            }
            else if (uri.Host.EndsWith("federalreserve.gov") && path.EndsWith("/H15_SWAPS_Y10.txt"))
            {
                contentType = "text/plain";
                var rows = _rows.Where(x => x.Code == "H15_SWAPS_Y10").ToList();
                if (rows.Any())
                {
                    return Encoding.ASCII.GetBytes("Series Description,Market yield on U.S. dollar interest rate swaps, 10-year\n"
                        + "Time Period,SWAPS_Y10\n"
                        + string.Concat(rows.Select(x => x.Date.ToString("yyyy-MM-dd", Invariant) + "," + x.Close.ToString(Invariant) + "\n")));
                }
            }
            return page != null ? EucJp.GetBytes(page) : null;
        }

        /// <summary>
        /// The rows of a code between the dates that the query gives as year, month and day.
        /// </summary>
        private List<PriceRow> Rows(Dictionary<string, string> query, string code, string fy, string fm, string fd, string ty, string tm, string td)
        {
            if (!new[] { code, fy, fm, fd, ty, tm, td }.All(query.ContainsKey) || !_rows.Any(x => x.Code == query[code]))
            {
                return null;
            }
            var from = new DateTime(int.Parse(query[fy]), int.Parse(query[fm]), int.Parse(query[fd]));
            var to = new DateTime(int.Parse(query[ty]), int.Parse(query[tm]), int.Parse(query[td]));
            return _rows.Where(x => x.Code == query[code] && x.Date >= from && x.Date <= to).OrderBy(x => x.Date).ToList();
        }

        /// <summary>
        /// Today's row of a code, else its latest before today.
        /// </summary>
        private PriceRow Latest(string code)
        {
            return _rows.Where(x => x.Code == code && x.Date <= DateTime.Today).OrderBy(x => x.Date).LastOrDefault();
        }

        private static string Number(double value)
        {
            return value.ToString("#,##0.####", Invariant);
        }

        private static string Html(string table)
        {
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=EUC-JP\"></head><body>\n"
                + table + "\n</body></html>\n";
        }

        private static string Cells(params double[] values)
        {
            return string.Concat(values.Select(x => "<td>" + Number(x) + "</td>"));
        }

        private static string StockHistory(List<PriceRow> rows)
        {
            if (rows == null) return null;
            return Html("<table summary=\"終値時系列データ一覧\">\n"
                + "<tr><th>日付</th><th>終値</th><th>始値</th><th>高値</th><th>安値</th><th>出来高</th><th>調整後終値</th></tr>\n"
                + string.Concat(rows.Select(x => "<tr><th scope=\"row\">" + x.Date.ToString("yyyy年MM月dd日", Invariant) + "</th>"
                    + Cells(x.Close, x.Open, x.High, x.Low, x.Volume, x.Adjusted) + "</tr>\n"))
                + "</table>");
        }

        private static string StockQuote(PriceRow row)
        {
            if (row == null) return null;
            return Html("<table summary=\"株価\"><tbody><tr><td><b>15:00\n(" + row.Date.ToString("M/d", Invariant) + ")</b></td>"
                + "<td>0</td><td>0%</td>" + Cells(row.Close, row.Open, row.High, row.Low) + "</tr></tbody></table>");
        }

        private static string ExchangeHistory(List<PriceRow> rows)
        {
            if (rows == null) return null;
            return Html("<table class=\"ruled\" summary=\"\">\n"
                + "<tr><th>日付</th><th>安値</th><th>高値</th><th>始値</th><th>終値</th></tr>\n"
                + string.Concat(rows.Select(x => "<tr><th scope=\"row\">" + x.Date.ToString("yyyy/MM/dd", Invariant) + "</th>"
                    + Cells(x.Low, x.High, x.Open, x.Close) + "</tr>\n"))
                + "</table>");
        }

        private static string ExchangeQuote(PriceRow row)
        {
            if (row == null) return null;
            return Html("<table summary=\"現在レート\"><caption><p>" + row.Date.ToString("yyyy/MM/dd", Invariant) + " 15:00</p></caption>"
                + "<tbody><tr>" + Cells(row.Close, row.Close, row.Open, row.Low, row.High, row.Close - row.Open) + "</tr></tbody></table>");
        }

        private static string YahooTable(List<PriceRow> rows)
        {
            if (rows == null) return null;
            return Html("<table>\n<tr bgcolor=\"#dcdcdc\"><th>日付</th><th>始値</th><th>高値</th><th>安値</th><th>終値</th><th>出来高</th><th>調整後終値</th></tr>\n"
                + string.Concat(rows.Select(x => "<tr bgcolor=\"#ffffff\"><td>" + x.Date.ToString("yyyy/MM/dd", Invariant) + "</td>"
                    + Cells(x.Open, x.High, x.Low, x.Close, x.Volume, x.Adjusted) + "</tr>\n"))
                + "</table>");
        }
    }
}
