using System;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// Gives information about a document
  /// </summary>
  public sealed class DocumentInfo
  {
    /// <summary>
    /// Unique ID for the record
    /// </summary>
    private Guid _documentId;

    /// <summary>
    /// The author name
    /// </summary>
    private string _authorName;

    /// <summary>
    /// The reporting group name
    /// </summary>
    private string _recordingGroupName;

    /// <summary>
    /// The language 
    /// </summary>
    private string _language;

    /// <summary>
    /// The length of the document in characters
    /// </summary>
    private int _textLength;

    /// <summary>
    /// The length of the audio in bytes.
    /// </summary>
    private Int64 _audioLength;

    /// <summary>
    /// Unique ID for the record
    /// </summary>
    public Guid DocumentID
    {
      get
      {
        return _documentId;
      }

      set
      {
        _documentId = value;
      }
    }

    /// <summary>
    /// The author name
    /// </summary>
    public string AuthorName
    {
      get
      {
        return _authorName;
      }

      set
      {
        _authorName = value;
      }
    }

    /// <summary>
    /// The reporting group name
    /// </summary>
    public string ReportingGroupName
    {
      get
      {
        return _recordingGroupName;
      }

      set
      {
        _recordingGroupName = value;
      }
    }

    /// <summary>
    /// The language  
    /// </summary>
    public string Language
    {
      get
      {
        return _language;
      }

      set
      {
        _language = value;
      }
    }

    /// <summary>
    /// The length of the document in characters
    /// </summary>
    public int TextLength
    {
      get
      {
        return _textLength;
      }

      set
      {
        _textLength = value;
      }
    }

    /// <summary>
    /// The length of the audio in bytes
    /// </summary>
    public Int64 AudioLength
    {
      get
      {
        return _audioLength;
      }

      set
      {
        _audioLength = value;
      }
    }

    /// <summary>
    /// String representation
    /// </summary>
    public override string ToString()
    {
      // TextLength and AudioLength are left out of the string.
      return string.Format("DocumentInfo: DocumentID: {0},  AuthorName: {1}, ReportingGroupName: {2}, Language: {3} ", DocumentID, AuthorName, ReportingGroupName, Language);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DocumentInfo()
    {
    }
  }

}
