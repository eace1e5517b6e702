using System;
using System.IO;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// Internally used grammar collection, primarily used for mocking up of ReportingGrammarCollection 
  /// </summary>
  internal class GrammarCollectionInternal : IReportingGrammarCollection
  {
    /// <summary>
    /// The internal collection we're representing
    /// </summary>
    private readonly PELVOVAN.ReportingInternal.Interfaces.IReportingGrammarCollection _collection;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="collection">internal collection we're representing</param>
    public GrammarCollectionInternal(PELVOVAN.ReportingInternal.Interfaces.IReportingGrammarCollection collection)
    {
      _collection = collection;
    }

    /// <summary>
    /// The collection of user grammars
    /// </summary>
    public System.Collections.Generic.List<GrammarItem> Content
    {
      get
      {
        try
        {
          // The conversion in this case is a lazy conversion
          // In the get_content method if we call System.IO.Stream.Read no data gets read, that happens
          // when we get the values from the enumerator
          // Basically the conversion in this case is the value returned from Read not actual Data,
          // so we can't convert it without issuing a Read
          return new DomainToDtoConverter<System.Collections.Generic.List<PELVOVAN.ReportingInternal.GrammarItem>, System.Collections.Generic.List<GrammarItem>>(_collection.Content).
            Convert(PELVOVAN.ReportingInternal.ConverterDelegateFactory.GrammarFileConverterMethod);
        }
        catch (PELVOVANExceptionBase e)
        {
          throw ObjectConverter.ConvertInternalExceptionToPublic(e);
        }
        catch (Exception e)
        {
          PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
          throw;
        }
      }
    }

    /// <summary>
    /// Updates the content on a grammar to be used or no
    /// </summary>
    /// <param name="grammarID">ID of the grammar to update</param>
    /// <param name="useGrammar">Whether to use the grammr or not</param>
    public void Activate(Guid grammarID, bool useGrammar)
    {
      PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Activate(grammarID:{0}, useGrammar:{1})", grammarID, useGrammar));
      try
      {
        _collection.Activate(grammarID, useGrammar);
      }
      catch (PELVOVANExceptionBase e)
      {
        throw ObjectConverter.ConvertInternalExceptionToPublic(e);
      }
      catch (Exception e)
      {
        PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
        throw;
      }
    }

    /// <summary>
    /// Adds a new grammar to the collection
    /// </summary>
    /// <param name="filePath">File name to add</param>
    public Guid Add(string filePath)
    {
      PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Add(filePath:{0})", filePath));

      // A missing file raises a plain ArgumentException instead of an PELVOVAN exception.
      if (!System.IO.File.Exists(filePath))
      {
        // this is the same thing as InvalidCommandException
        throw new ArgumentException(string.Format("File does not exist - \"{0}\"", filePath));
      }

      try
      {
        // The file path is passed with the contents so the core can name the source of the
        // grammar.
        return _collection.Add(System.IO.File.ReadAllBytes(filePath), filePath);
      }
      catch (PELVOVANGrammarLanguageMismatch glme)
      {
        PELVOVANContainer.CurrentLog.Error("An error occurred while loading the grammar ", glme);
        // The public exception carries the file path and the current recognition language; the
        // internal exception is logged but not attached.
        throw new PELVOVANGrammarLanguageMismatchException(filePath, ReportingFactory.Reporting.SpeechRecognitionLanguage);
      }
      catch (PELVOVANGrammarCompileError gce)
      {
        PELVOVANContainer.CurrentLog.Error("An error occurred while compiling the grammar ", gce);
        throw;
      }
      catch (PELVOVANGrammarLoadException gle)
      {
        PELVOVANContainer.CurrentLog.Error("An error occurred while loading the grammar ", gle);
        throw;
      }
      catch (PELVOVANExceptionBase e)
      {
        throw ObjectConverter.ConvertInternalExceptionToPublic(e);
      }
      catch (Exception e)
      {
        PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
        throw;
      }
    }

    /// <summary>
    /// Adds a new grammar to the collection
    /// </summary>
    /// <param name="bytes">Bytes to compile grammar from</param>
    public Guid Add(byte[] bytes)
    {
      PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Add()"));
      try
      {
        return _collection.Add(bytes);
      }
      catch (PELVOVANGrammarCompileError gce)
      {
        PELVOVANContainer.CurrentLog.Error("An error occurred while compiling the grammar ", gce);
        throw;
      }
      catch (PELVOVANGrammarLoadException gle)
      {
        // gle exception is throw in a lot of cases, so we need to check the exception type here
        // if glme then throw that, otherwise rethrow the original exception
        if (gle.GetType() == typeof(PELVOVANGrammarLanguageMismatch) || (gle.InnerException != null && gle.InnerException.Message == Represent.CommandType.ToString(CommandType.GrammarLanguageMismatch)))
        {
          // There is no file path to report, so a fixed label names the source instead.
          throw new PELVOVANGrammarLanguageMismatchException("Grammar byte array", ReportingFactory.Reporting.SpeechRecognitionLanguage);
        }

        throw;
      }
      catch (PELVOVANExceptionBase e)
      {
        throw ObjectConverter.ConvertInternalExceptionToPublic(e);
      }
      catch (Exception e)
      {
        PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
        throw;
      }
    }

    /// <summary>
    /// Removes a grammar with the given ID
    /// </summary>
    /// <param name="grammarID">ID of the grammar to remove</param>
    public void Remove(Guid grammarID)
    {
      PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Remove(grammarID:{0}", grammarID));
      try
      {
        _collection.Remove(grammarID);
      }
      catch (PELVOVANExceptionBase e)
      {
        throw ObjectConverter.ConvertInternalExceptionToPublic(e);
      }
      catch (Exception e)
      {
        PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
        throw;
      }
    }
  }
}
