/*
 * Shifts a selection's start and end offsets between two text forms of a Word document by walking
 * the visual text once. The text is split at the two-character delimiter, and each piece is
 * scanned for field sections bounded by the field begin and end characters, while a running
 * position in WordFieldsSeparatorCounter advances over them. Align picks callbacks by direction
 * and document type. These callbacks either change the visual offsets directly or build up
 * counters that Align adds or subtracts at the end. Once the running position reaches the start,
 * only the end changes, and the walk stops when the position reaches the end. Callers construct
 * the object, call Align, then read SelectionStart and SelectionEnd.
 */
using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common.NativeMethodWrappers;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
  /// <summary>
  /// Helper class to align text selection offsets between two text representations of a Word document.
  /// </summary>
  class SelectionAligner
  {
    /// <summary>
    /// Direction of selection change.
    /// </summary>
    internal enum AlignmentDirection
    {
      XamlToHtml = 1,

      HtmlToXaml = 0
    }

    /// <summary>
    /// Types of Word documents supported.
    /// </summary>
    internal enum WordDocumentType
    {
      HardConvertedPdfPreview = 1,

      Regular = 0
    }

    /// <summary>
    /// Tokenizer delimiters.
    /// </summary>
    static readonly string[] Delimiters = { "\r\u0007" };

    /// <summary>
    /// Length of delimiter tokens.
    /// </summary>
    static readonly int DelimiterLength = Delimiters[0].Length;

    /// <summary>
    /// Separator of Word field arguments.
    /// </summary>
    static readonly char[] FieldsTerminator = { ' ' };

    /// <summary>
    /// Separator used when parsing raw Word field text.
    /// </summary>
    static readonly char[] FieldsExtraSeparator = { '$' };

    /// <summary>
    /// Word field begin character.
    /// </summary>
    const char FieldBeginCharacter = '\u0013';

    /// <summary>
    /// Word field end character.
    /// </summary>
    const char FieldEndCharacter = '\u0015';

    /// <summary>
    /// Helper class to track the text position, the separator counts and the Word fields encountered while processing.
    /// </summary>
    private sealed class WordFieldsSeparatorCounter
    {
      /// <summary>
      /// Running offset in the visual text. ProcessRanges compares it against the current visual
      /// selection start and end.
      /// </summary>
      public int TextRange { get; set; }
      /// <summary>
      /// The begin and end counters collect the adjustments that Align applies to the visual start
      /// and end after the walk.
      /// </summary>
      public int FieldBeginSeparatorCounter { get; set; }
      public int FieldEndSeparatorCounter { get; set; }
      /// <summary>
      /// Becomes true once TextRange reaches the selection start and is never reset during one
      /// Align call, so from then on callbacks change only end-side values.
      /// </summary>
      public bool IsFieldsProcess { get; set; }
      /// <summary>
      /// Stack of raw field texts. IdentifyWordFieldsRawtext pushes onto it and pops a matching
      /// entry.
      /// </summary>
      private readonly Stack<string> _wordbookmarkVars;

      public WordFieldsSeparatorCounter()
      {
        TextRange = 0;
        FieldBeginSeparatorCounter = 0;
        FieldEndSeparatorCounter = 0;
        IsFieldsProcess = false;
        _wordbookmarkVars = new Stack<string>();
      }

      /// <summary>
      /// Remembers the raw text of a Word field.
      /// </summary>
      /// <param name="fieldtext"></param>
      public void PushField(string fieldtext)
      {
          _wordbookmarkVars.Push(fieldtext);
      }

      /// <summary>
      /// Checks if the raw Word field text matches the last remembered one.
      /// </summary>
      /// <returns></returns>
      public bool IsFieldRawtextAligned(string fieldtext)
      {
        return _wordbookmarkVars.Count > 0 && _wordbookmarkVars.Peek() == fieldtext;
      }

      /// <summary>
      /// Forgets the last remembered raw Word field text.
      /// </summary>
      public void PopField()
      {
        _wordbookmarkVars.Pop();
      }
    }

    /// <summary>
    /// Create a helper instance for aligning the current selection.
    /// </summary>
    /// <param name="currentSelectionStart"></param>
    /// <param name="currentSelectionEnd"></param>
    /// <param name="visualText"></param>
    /// <param name="htmlVersionBookmarkMap"></param>
    /// <param name="typeOfDocument"></param>
    public SelectionAligner(int currentSelectionStart, int currentSelectionEnd, string visualText, Dictionary<string, string> htmlVersionBookmarkMap,  WordDocumentType typeOfDocument)
    {
      // The original and visual offsets start equal. The originals never change and only gate
      // OnLiteral, while the visual ones are adjusted by Align.
      _currentSelectionStart    = currentSelectionStart;
        _currentVisualSelectionStart = _currentSelectionStart;
      _currentSelectionEnd      = currentSelectionEnd;
        _currentVisualSelectionEnd = _currentSelectionEnd;
        _visualtext = visualText;
        _htmlVersionBookmarkMap   = htmlVersionBookmarkMap;

      _docType                  = typeOfDocument;
    }

    public void Align(AlignmentDirection direction)
    {
      _direction = direction;
      // Each call gets a fresh counter, but the visual offsets are not reset, so a second Align
      // call starts from the already adjusted values.
      _helper = new WordFieldsSeparatorCounter();

      switch (_direction)
      {
        case AlignmentDirection.XamlToHtml:
          {
            if (_docType == WordDocumentType.HardConvertedPdfPreview)
            {
                // Callback order is literal, remove-item, delimiter, bookmark-found, regular. In
                // this direction field lengths are added to the selection directly, and delimiters
                // decrement the counters.
                TokenizeString(OnLiteral, OnRegular, OnWordFieldsTerminatorFound, OnWordFieldsTerminatorFound, () => OnWordFieldsStart(2));
            }
            else
            {
                TokenizeString(OnLiteral, OnRegular, OnWordFieldsTerminatorFound, () => { }, OnRegular);
            }

            // Worked example for a regular document: text "ab", delimiter, "cd" with start 3 and
            // end 5. After "ab" the position is 4 and the delimiter decrements both counters to
            // -1. "cd" brings the position to 6, which is at least 5, so the walk stops. The
            // result is start 2 and end 4.
            _currentVisualSelectionStart   += _helper.FieldBeginSeparatorCounter;
            _currentVisualSelectionEnd   += _helper.FieldEndSeparatorCounter;
          }
          break;

        case AlignmentDirection.HtmlToXaml:
          {
            if (_docType == WordDocumentType.HardConvertedPdfPreview)
            {
                // In this direction field lengths go into the counters, which are subtracted
                // afterwards. Delimiters move the selection forward by one, and removed items move
                // it back.
                TokenizeString(OnWordFieldsStart, OnIgnore, OnInclude, OnInclude, () => OnIgnore(2));
            }
            else
            {
                TokenizeString(OnWordFieldsStart, OnIgnore, OnInclude, () => { }, OnIgnore);
            }

            // With the same input as above, the delimiter moves the selection to start 4 and end
            // 6. ProcessRanges then compares against these moved values, so the walk stops when
            // "cd" ends at position 6. The counters stay 0, giving start 4 and end 6.
            _currentVisualSelectionStart   -= _helper.FieldBeginSeparatorCounter;
            _currentVisualSelectionEnd   -= _helper.FieldEndSeparatorCounter;
          }
          break;

        default:
          throw new ArgumentOutOfRangeException("direction");
      }
    }

    public int SelectionStart
    {
        get { return _currentVisualSelectionStart; }
    }

    public int SelectionEnd
    {
        get { return _currentVisualSelectionEnd; }
    }

    void OnInclude()
    {
      _currentVisualSelectionEnd++;

      if (!_helper.IsFieldsProcess)
      {
        _currentVisualSelectionStart++;
      }
    }

    void OnLiteral(int wordrange)
    {
      // A zero original offset is never shifted by field lengths, so a selection at the very
      // beginning stays at 0.
      if(_currentSelectionEnd > 0) _currentVisualSelectionEnd  += wordrange;

      if(!_helper.IsFieldsProcess && _currentSelectionStart > 0) _currentVisualSelectionStart += wordrange;
    }

    void OnRegular()
    {
      _helper.FieldEndSeparatorCounter++;

      if (!_helper.IsFieldsProcess)
      {
        _helper.FieldBeginSeparatorCounter++;
      }
    }

    void OnWordFieldsStart(int wordrange)
    {
      _helper.FieldEndSeparatorCounter += wordrange;

      if (!_helper.IsFieldsProcess)
      {
        _helper.FieldBeginSeparatorCounter += wordrange;
      }
    }

    void OnIgnore()
    {
      _currentVisualSelectionEnd--;

      if (!_helper.IsFieldsProcess)
      {
        _currentVisualSelectionStart--;
      }
    }

    void OnIgnore(int wordrange)
    {
      _currentVisualSelectionEnd -= wordrange;

      if (!_helper.IsFieldsProcess)
      {
          _currentVisualSelectionStart -= wordrange;
      }
    }

    void OnWordFieldsTerminatorFound()
    {
      _helper.FieldEndSeparatorCounter--;

      if (!_helper.IsFieldsProcess)
      {
        _helper.FieldBeginSeparatorCounter--;
      }
    }

    void OnDelimiter(int wordrange)
    {
      _helper.FieldEndSeparatorCounter -= wordrange;

      if (!_helper.IsFieldsProcess)
      {
        _helper.FieldBeginSeparatorCounter -= wordrange;
      }
    }

    /// <summary>
    /// Returns true when the walk can stop. As a side effect it switches to end-only adjustment
    /// once the start has been passed.
    /// </summary>
    bool ProcessRanges()
    {
      // Check completion criterion
      if (_helper.TextRange >= _currentVisualSelectionStart)
      {
        _helper.IsFieldsProcess = true;

        if (_helper.TextRange >= _currentVisualSelectionEnd)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns the length that a PAGEREF field code stands for in the other form: 0 for a
    /// "section_" bookmark, the mapped text's length if the bookmark is mapped, otherwise the
    /// length of a built "_PAGEREF name \h" string. Any other field code returns -1. For example, "
    /// PAGEREF bm1 \h " with bm1 not in the map gives "_PAGEREF bm1 \h", length 15.
    /// </summary>
    int OnReferencefieldBookmarkarg(string match)
    {
      var commandLineargs = match.Split(FieldsTerminator, StringSplitOptions.RemoveEmptyEntries);

      if ((commandLineargs.Length >= 2) && (commandLineargs[0] == "PAGEREF"))
        {
          var bookmarkvar = commandLineargs[1];
            if (bookmarkvar.StartsWith("section_"))
            {
                return 0;
            }

            var replacebookmarkvar = string.Empty;

          if (_htmlVersionBookmarkMap.ContainsKey(bookmarkvar))
          {
            replacebookmarkvar = _htmlVersionBookmarkMap[bookmarkvar];
          }
          else
          {
            replacebookmarkvar = "_PAGEREF " + bookmarkvar + " \\h";
          }

            return replacebookmarkvar.Length;
        }

      return -1;
    }

    bool IdentifyWordFieldsRawtext(string match)
    {
      // Split on '$'. The text must have at least three terms and a first term of exactly one
      // space. For example, " $\$name$x" splits into " ", "\", "name" and "x", so "name" is pushed
      // and the method returns true.
      var terms = match.Split(FieldsExtraSeparator);

      if ((terms.Length >= 3) && (terms[0] == " "))
      {
        var termOfinterest = terms[2];

        switch (terms[1])
        {
          // This literal is a single backslash character.
          case "\\":
            // terms[3] is read only when a fourth term is present.
            if ((terms.Length > 3) && !string.IsNullOrWhiteSpace(terms[3]))
            {
                _helper.PushField(termOfinterest);
                return true;
            }
            break;

          case "$":
            // Returns true and forgets the entry only when the third term equals the most recently
            // pushed text.
            if (_helper.IsFieldRawtextAligned(termOfinterest))
            {
              _helper.PopField();
              return true;
            }
            break;

          default:
            break;
        }
      }

      return false;
    }

    /// <summary>
    /// Handles every begin/end field pair inside one word. Each begin is matched to the first end
    /// after it, and a begin with no end stops scanning of the word. Returns true as soon as the
    /// selection end has been reached.
    /// </summary>
    bool ForWordfieldsHandleTokenizing(string word, int currentRange, Action<int> onLiteralAlt,
                                            Action onRemoveItemAlt, Action onReferencefieldBookmarkargFound, Action onRegularAlt)
    {
      var sectionBeginOffset = word.IndexOf(FieldBeginCharacter, 0);
      int sectionEndOffset = -1;
      int postBackacknowledge = 0;

      while (sectionBeginOffset >= 0)
      {
        sectionEndOffset  = word.IndexOf(FieldEndCharacter, sectionBeginOffset + 1);

        if (sectionEndOffset >= 0)
        {
          int sectionLength = sectionEndOffset - sectionBeginOffset + 1;
          string sectionText = word.Substring(sectionBeginOffset + 1, sectionLength - 2);

          // postBackacknowledge adds the replacement lengths of earlier PAGEREF fields in this
          // word. For example, with currentRange 10, a field starting at offset 1 and one earlier
          // 15-character replacement, the position is 26.
          _helper.TextRange = currentRange + sectionBeginOffset + postBackacknowledge;

          if (ProcessRanges())
          {
            return true;
          }

          // Records whether this field starts exactly at the selection start. If the walk then
          // finishes inside the replacement, the XamlToHtml start is moved past the field.
          var alignrangepoint = _helper.TextRange == _currentVisualSelectionStart;

          // Parse and see if representation needs adjustments
          _helper.TextRange += sectionLength;
          onLiteralAlt(sectionLength);
          int sectionInnerText = OnReferencefieldBookmarkarg(sectionText);

          if (sectionInnerText > 0)
          {
            _helper.TextRange += sectionInnerText;
            // Later fields in the same word are positioned after this replacement's length.
            postBackacknowledge += sectionInnerText;

            var resumewithspaceremoval = _helper.IsFieldsProcess;

            if (ProcessRanges())
            {
                if(alignrangepoint && _direction == AlignmentDirection.XamlToHtml)
                {
                    _currentVisualSelectionStart +=  sectionLength;
                }

                return true;
            }
            else if((_direction == AlignmentDirection.XamlToHtml) && (!resumewithspaceremoval) && _helper.IsFieldsProcess)
            {
              // In XamlToHtml, when this replacement carried the position across the selection
              // start, the begin counter still receives this one step.
              _helper.FieldBeginSeparatorCounter++;
            }

            onRemoveItemAlt();
          }
          else
          {
            // Reached for non-PAGEREF fields and for PAGEREF fields that report 0. Fields whose
            // text is empty or blank trigger no callbacks here.
            if(!string.IsNullOrWhiteSpace(sectionText))
            {
              onRemoveItemAlt();
                if (_docType == WordDocumentType.HardConvertedPdfPreview)
                {
                  onReferencefieldBookmarkargFound();
                }
                if(IdentifyWordFieldsRawtext(sectionText))
                {
                    onRegularAlt();
                }
            }

            if (ProcessRanges())
            {
              return true;
            }
          }
        }
        else
        {
          break;
        }

        sectionBeginOffset = word.IndexOf(FieldBeginCharacter, sectionEndOffset + 1);
      }

      return false;
    }

    bool ProcessWordRange(string word, Action<int> onLiteralAlt, Action onRemoveItemAlt, Action onDelimiterAlt, Action onReferencefieldBookmarkargFound, Action onRegularAlt)
    {
      var wordRangeStart = _helper.TextRange;

      // Process the Word fields contained in the word
      if (ForWordfieldsHandleTokenizing(word, wordRangeStart, onLiteralAlt, onRemoveItemAlt, onReferencefieldBookmarkargFound, onRegularAlt))
      {
        return true;
      }

      // The position is reset to the raw end of the word, so replacement lengths added above count
      // only for checks made inside this word.
      _helper.TextRange = wordRangeStart + word.Length;

      if (ProcessRanges())
      {
        return true;
      }

      // The delimiter length and callback are applied after every word, including the last.
      _helper.TextRange    += DelimiterLength;
      onDelimiterAlt();

      if (ProcessRanges())
      {
        return true;
      }

      return false;
    }

    void TokenizeString(Action<int> onLiteralAlt, Action onRemoveItemAlt, Action onDelimiterAlt, Action onReferencefieldBookmarkargFound, Action onRegularAlt)
    {
      // StringSplitOptions.None keeps empty pieces, so consecutive delimiters each still advance
      // the position. Empty text yields one empty word.
      var words = _visualtext.Split(Delimiters, StringSplitOptions.None);

      foreach (var word in words)
      {
        if (ProcessWordRange(word, onLiteralAlt, onRemoveItemAlt, onDelimiterAlt, onReferencefieldBookmarkargFound, onRegularAlt))
        {
          return;
        }
      }

      return;
    }

    readonly string _visualtext;
    readonly int _currentSelectionStart;
      int _currentVisualSelectionStart;
    readonly int _currentSelectionEnd;
      int _currentVisualSelectionEnd;

    /// <summary>
    /// Maps bookmark names to replacement text; only the length of that text is used.
    /// </summary>
    readonly Dictionary<string, string> _htmlVersionBookmarkMap;
    private WordFieldsSeparatorCounter _helper;
    AlignmentDirection _direction;
    readonly WordDocumentType _docType;
  };
}
