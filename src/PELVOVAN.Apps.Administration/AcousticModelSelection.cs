using System;
using System.Collections.Generic;
using PELVOVAN.CentralRepository;

/// <summary>
/// One acoustic model slot of a user (language and input device) in the user details view: whether
/// the model is assigned, and whether that was changed since it was loaded.
/// </summary>
public sealed class AcousticModelSelection
{
    private readonly AcousticModel acousticModel;
    private readonly bool originallyAssigned;
    private bool assigned;

    public AcousticModelSelection(AcousticModel acousticModel, bool assigned)
    {
        this.acousticModel = acousticModel;
        this.originallyAssigned = assigned;
        this.assigned = assigned;
    }

    /// <summary>
    /// One selection for each input device and each language of an installed speech recognition
    /// package; the user's assigned models come in assigned.
    /// </summary>
    public static List<AcousticModelSelection> CreateSelections(UserViewModel userViewModel)
    {
        List<AcousticModel> assignedModels = null;
        // A user not yet saved has no models.
        if (!string.IsNullOrEmpty(userViewModel.GetUserName()))
        {
            assignedModels = userViewModel.LoadAssignedAcousticModels();
        }
        if (assignedModels == null)
        {
            assignedModels = new List<AcousticModel>();
        }

        List<SpeechRecognitionLanguage> languages = new List<SpeechRecognitionLanguage>();
        foreach (SpeechRecognitionPackage package in CentralRepositoryFactory.SpeechRecognitionPackageAdministration.GetSpeechRecognitionPackages())
        {
            if (!languages.Contains(package.Language))
            {
                languages.Add(package.Language);
            }
        }

        List<AcousticModelSelection> selections = new List<AcousticModelSelection>();
        foreach (SpeechRecognitionLanguage language in languages)
        {
            foreach (InputDevice device in (InputDevice[])Enum.GetValues(typeof(InputDevice)))
            {
                AcousticModel model = assignedModels.Find(am => am.Language == language && am.DeviceType == device);
                selections.Add(model != null
                    ? new AcousticModelSelection(model, true)
                    : new AcousticModelSelection(new AcousticModel(language, device), false));
            }
        }
        return selections;
    }

    public AcousticModel GetAcousticModel()
    {
        return acousticModel;
    }

    public SpeechRecognitionLanguage GetLanguage()
    {
        return acousticModel.Language;
    }

    public string GetLanguageText()
    {
        return acousticModel.Language.ToString();
    }

    public InputDevice GetDevice()
    {
        return acousticModel.DeviceType;
    }

    public long GetMaterialsUsed()
    {
        return acousticModel.MaterialUsedForAdaptation;
    }

    public int GetModelVersion()
    {
        return acousticModel.Version;
    }

    public bool IsAssigned()
    {
        return assigned;
    }

    public void SetAssigned(bool assigned)
    {
        this.assigned = assigned;
    }

    /// <summary>
    /// True when the assignment differs from the one loaded.
    /// </summary>
    public bool IsModified()
    {
        return assigned != originallyAssigned;
    }
}
