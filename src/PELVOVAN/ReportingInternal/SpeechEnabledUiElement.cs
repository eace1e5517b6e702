/*
 * Holds the state of one speech-enabled UI item behind the INavigableItem contract: voice
 * commands, an edit mode, a name, activity flags and a per-instance Guid. The focus and border
 * methods do nothing here and are virtual, so any visible behaviour must come from an override.
 */
using System;
using System.Collections.Generic;

using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Interfaces;

namespace PELVOVAN.ReportingInternal
{
  internal class SpeechEnabledUiElement : INavigableItem
  {
    private IEnumerable<string> commands;
    private EditModes editMode;
    private string name;
    private bool isActive;
    private bool isBoundToDocument;
    /// <summary>
    /// Generated once when the object is constructed and never reassigned, so two elements with the
    /// same Name still differ by Id.
    /// </summary>
    private readonly Guid id = Guid.NewGuid();
    public SpeechEnabledUiElement() { }
    public Guid Id
    {
      get
      {
        return this.id;
      }
    }
    public IEnumerable<string> Commands
    {
      get
      {
        return this.commands;
      }
      set
      {
        this.commands = value;
      }
    }
    public EditModes EditMode
    {
      get
      {
        return this.editMode;
      }
      set
      {
        this.editMode = value;
      }
    }
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }
    public bool IsActive
    {
      get
      {
        return this.isActive;
      }
      set
      {
        this.isActive = value;
      }
    }
    public bool IsBoundToDocument
    {
      get
      {
        return this.isBoundToDocument;
      }
      // Outside code can read this flag, but only code in this assembly can change it.
      internal set
      {
        this.isBoundToDocument = value;
      }
    }
    /// <summary>
    /// No-op here. A null audioFocusType is accepted because the parameter is nullable.
    /// </summary>
    public virtual void Focus(AudioFocusType? audioFocusType, bool force) { }
    public virtual void RemoveFocus() { }
    public virtual void DisableBorderColor() { }
    public virtual void EnableBorderColor() { }
  }
}
