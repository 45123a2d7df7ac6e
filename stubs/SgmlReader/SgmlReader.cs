// Stand-in for the SgmlReader library (not served by the NuGet registry here): the members that
// PriceAnalysis calls. The HTML is parsed by HtmlAgilityPack and read back as XML.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using HtmlAgilityPack;

namespace Sgml
{
    public enum CaseFolding
    {
        None,
        ToUpper,
        ToLower
    }

    /// <summary>
    /// Reads an HTML page from Href or InputStream as well-formed XML.
    /// </summary>
    public class SgmlReader : XmlReader
    {
        public string Href { get; set; }

        /// <summary>
        /// DocType is stored but never read. In the real SgmlReader, setting it to HTML selects the
        /// built-in HTML DTD.
        /// </summary>
        public string DocType { get; set; }

        public CaseFolding CaseFolding { get; set; }

        public TextReader InputStream { get; set; }

        private XmlReader _reader;

        private XmlReader Reader
        {
            get
            {
                if (_reader == null)
                {
                    var html = new HtmlDocument();
                    // The whole page is read and parsed the first time any reader member other
                    // than BaseURI is used. The real SgmlReader parses as it reads.
                    html.LoadHtml(InputStream != null ? InputStream.ReadToEnd() : Download(Href));
                    var doc = new XDocument(new XElement(Fold("html")));
                    foreach (var node in html.DocumentNode.ChildNodes)
                    {
                        AddNode(doc.Root, node);
                    }
                    _reader = doc.CreateReader();
                }
                return _reader;
            }
        }

        /// <summary>
        /// Decodes the page with the charset that the server names, UTF-8 otherwise.
        /// </summary>
        private static string Download(string href)
        {
            using (var client = new WebClient())
            {
                var bytes = client.DownloadData(href);
                var contentType = client.ResponseHeaders[HttpResponseHeader.ContentType] ?? "";
                var charset = contentType.Split(';').Select(x => x.Trim())
                    .FirstOrDefault(x => x.StartsWith("charset=", StringComparison.OrdinalIgnoreCase));
                var encoding = charset != null ? Encoding.GetEncoding(charset.Substring(8)) : Encoding.UTF8;
                return encoding.GetString(bytes);
            }
        }

        private string Fold(string name)
        {
            switch (CaseFolding)
            {
                case CaseFolding.ToLower: return name.ToLowerInvariant();
                case CaseFolding.ToUpper: return name.ToUpperInvariant();
                default: return name;
            }
        }

        private void AddNode(XElement parent, HtmlNode node)
        {
            // Only text and element nodes are copied, so comments are dropped. The real SgmlReader
            // returns comments as comment nodes.
            if (node.NodeType == HtmlNodeType.Text)
            {
                parent.Add(new XText(HtmlEntity.DeEntitize(node.InnerText)));
            }
            else if (node.NodeType == HtmlNodeType.Element)
            {
                // The html element itself becomes the root made above.
                var element = parent;
                if (node.Name != "html")
                {
                    element = new XElement(Fold(XmlConvert.EncodeLocalName(node.OriginalName)));
                    parent.Add(element);
                }
                foreach (var attribute in node.Attributes)
                {
                    element.SetAttributeValue(Fold(XmlConvert.EncodeLocalName(attribute.OriginalName)),
                        HtmlEntity.DeEntitize(attribute.Value));
                }
                foreach (var child in node.ChildNodes)
                {
                    AddNode(element, child);
                }
            }
        }

        #region XmlReader, handed on to the reader of the parsed page
        public override int AttributeCount { get { return Reader.AttributeCount; } }
        public override string BaseURI { get { return Href ?? string.Empty; } }
        public override int Depth { get { return Reader.Depth; } }
        public override bool EOF { get { return Reader.EOF; } }
        public override bool IsEmptyElement { get { return Reader.IsEmptyElement; } }
        public override string LocalName { get { return Reader.LocalName; } }
        public override string NamespaceURI { get { return Reader.NamespaceURI; } }
        public override XmlNameTable NameTable { get { return Reader.NameTable; } }
        public override XmlNodeType NodeType { get { return Reader.NodeType; } }
        public override string Prefix { get { return Reader.Prefix; } }
        public override ReadState ReadState { get { return Reader.ReadState; } }
        public override string Value { get { return Reader.Value; } }
        public override string GetAttribute(int i) { return Reader.GetAttribute(i); }
        public override string GetAttribute(string name) { return Reader.GetAttribute(name); }
        public override string GetAttribute(string name, string namespaceURI) { return Reader.GetAttribute(name, namespaceURI); }
        public override string LookupNamespace(string prefix) { return Reader.LookupNamespace(prefix); }
        public override bool MoveToAttribute(string name) { return Reader.MoveToAttribute(name); }
        public override bool MoveToAttribute(string name, string ns) { return Reader.MoveToAttribute(name, ns); }
        public override bool MoveToElement() { return Reader.MoveToElement(); }
        public override bool MoveToFirstAttribute() { return Reader.MoveToFirstAttribute(); }
        public override bool MoveToNextAttribute() { return Reader.MoveToNextAttribute(); }
        public override bool Read() { return Reader.Read(); }
        public override bool ReadAttributeValue() { return Reader.ReadAttributeValue(); }
        public override void ResolveEntity() { Reader.ResolveEntity(); }

        protected override void Dispose(bool disposing)
        {
            // The callers hand the response stream over and never close it themselves.
            if (disposing && InputStream != null)
            {
                InputStream.Dispose();
            }
            if (disposing && _reader != null)
            {
                _reader.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
