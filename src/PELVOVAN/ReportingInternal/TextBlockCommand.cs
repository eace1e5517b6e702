/*
 * Serializable data record for one command: the words that trigger it, its name and active flag,
 * and its content as raw bytes with a format label.
 */
using System;
using System.Collections.Generic;

namespace PELVOVAN.ReportingInternal
{
  [Serializable()]
  sealed class TextBlockCommand
  {
    public TextBlockCommand() { }
    public long Id { get; set; }
    public Guid Guid { get; set; }
    public List<string> WordsToSay { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; }
    public byte[] Content { get; set; }
    public string ContentFormat { get; set; }
  }
}
