/*
 * Serializes a TraceRecord once, at construction, into a small indented XML report. The text
 * serves both as the source entry and as the content later written to a stream. The timestamps
 * therefore record when the object was built, not when the content is written.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

sealed class MetadataXmlSource : StreamSource
{
    private TraceRecord report;
    private StringBuilder xml = new StringBuilder();

    public MetadataXmlSource(TraceRecord report)
        : base(".report.xml", Localization.Report_Title, null)
    {
        this.report = report;

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        using (XmlWriter writer = XmlWriter.Create(new Utf8StringWriter(xml), settings))
        {
            writer.WriteStartDocument();
            // The element names are fixed strings that do not follow the TraceRecord property
            // names. Readers of the report depend on these names.
            writer.WriteStartElement(@"report");
            writer.WriteElementString(@"description", report.Source);
            writer.WriteElementString(@"email", report.Category);
            writer.WriteElementString(@"syncGuid", report.Note);
            writer.WriteElementString(@"syncReason", report.Code);
            writer.WriteElementString(@"rsdkingVersion", report.Reference);
            writer.WriteElementString(@"identifier", report.Identifier);
            // A single clock reading feeds both elements, so the local and UTC times describe the
            // same instant, both in round-trip "O" format.
            DateTime t = DateTime.Now;
            writer.WriteElementString(@"timeLocal", t.ToString(@"O"));
            writer.WriteElementString(@"timeUtc", t.ToUniversalTime().ToString(@"O"));
            writer.WriteEndDocument();
        }

        SetEntry(xml.ToString());
    }

    protected override void WriteContent(Stream stream)
    {
        // A StreamWriter with no encoding writes UTF-8 without a byte-order mark. Disposing it
        // also closes the stream that was passed in.
        StreamWriter writer = new StreamWriter(stream);
        try
        {
            writer.Write(xml.ToString());
        }
        finally
        {
            writer.Dispose();
        }
    }

    /// <summary>
    /// XmlWriter takes the declaration's encoding from the TextWriter. A plain StringWriter would
    /// report UTF-16, so this makes the declaration say utf-8, matching the bytes WriteContent
    /// emits.
    /// </summary>
    private sealed class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter(StringBuilder sb) : base(sb) { }

        public override Encoding Encoding { get { return new UTF8Encoding(false); } }
    }
}
