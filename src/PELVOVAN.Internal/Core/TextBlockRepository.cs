/*
 * Stores binary text-block content in one dictionary keyed by TextBlockRepositoryKey objects, and
 * finds entries by key object, name, Guid or Id. Add rejects a new key when any of three checks
 * matches, tested in this order: its Id or Guid, then its name, then any grapheme in
 * InvokeBySaying. ChangeActivation sets the Active flag on keys already stored, and Remove deletes
 * entries by Guid. Both of these raise Updated only when something actually changed. Apart from
 * the exact-key fast path, every lookup is a linear scan over the keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
internal class TextBlockRepository : ITextBlockRepository
{
    public TextBlockRepository()
    {
        // All other members reach this dictionary through ContentDictionary, so a derived class
        // works on the same store.
        this.contents = new Dictionary<TextBlockRepositoryKey, byte[]>();
    }

    /// <summary>
    /// ChangeActivation and Remove raise this when they changed something; Add and Clear never
    /// raise it.
    /// </summary>
    public event EventHandler<EventArgs> Updated;

    /// <summary>
    /// Gets the keys
    /// </summary>
    public virtual IEnumerable<TextBlockRepositoryKey> Keys
    {
        // Returns the dictionary's live key collection, so it reflects later adds and removes.
        get { return this.ContentDictionary.Keys; }
    }

    protected IDictionary<TextBlockRepositoryKey, byte[]> ContentDictionary
    {
        get
        {
            return this.contents;
        }
    }

    /// <summary>
    /// Gets TextBlock content for key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>The TextBlock content.</returns>
    public virtual byte[] this[string key]
    {
        get
        {
            // Matches on Name and takes the first key with an equal name; an unknown name returns
            // null instead of throwing.
            var foundKey = this.GetMatchingKey(key);
            return foundKey == null ? null : this.ContentDictionary[foundKey];
        }
    }
    #region changes

    public virtual void ChangeActivation(IList<Guid> activationIds, IList<Guid> deactivationIds)
    {
        if (activationIds == null)
        {
            throw new ArgumentNullException("activationIds");
        }
        if (deactivationIds == null)
        {
            throw new ArgumentNullException("deactivationIds");
        }
        // A Guid that appears in both lists is rejected before any flag is touched.
        var intersection = activationIds.Intersect(deactivationIds).ToList();
        if (intersection.Count > 0)
        {
            string errorString = string.Format("Parameter mismatch: It is not possible to activate and deactivate elements at the same time.");
            throw new ArgumentException(errorString);
        }
        bool wasChanged = false;
        // Flags are changed in place on the stored keys. An unknown Guid throws partway through,
        // so flags set in earlier iterations stay changed and Updated is not raised.
        foreach (var activationId in activationIds)
        {
            var key = this.GetMatchingKey(activationId);
            if (key == null)
            {
                var errorMessage = string.Format("Could not find an element with GUID={0}.", activationId);
                PELVOVANContainer.CurrentLog.Error(errorMessage);
                throw new ArgumentException(errorMessage);
            }
            if (!key.Active)
            {
                key.Active = true;
                wasChanged = true;
            }
        }
        foreach (var deactivationId in deactivationIds)
        {
            var key = this.GetMatchingKey(deactivationId);
            if (key == null)
            {
                var errorMessage = string.Format("Could not find an element with GUID={0}.", deactivationId);
                PELVOVANContainer.CurrentLog.Error(errorMessage);
                throw new ArgumentException(errorMessage);
            }
            if (key.Active)
            {
                key.Active = false;
                wasChanged = true;
            }
        }
        // Only a real flag change raises Updated; activating keys that are already active does
        // not.
        if (wasChanged && this.Updated != null)
        {
            this.Updated(this, new EventArgs());
        }
    }

    public virtual void Add(TextBlockRepositoryKey key, byte[] data)
    {
        // The first check that matches is logged and thrown as an ArgumentException, and nothing
        // is stored.
        if (this.IdAllreadyInRepository(key))
        {
            string incorrectKeyIdsString = string.Join(", ", key.InvokeBySaying.Select(x => x.Grapheme));

            string errorMessage = string.Format("The key [{0}] with Id {1} and Guid <{2}> and InvokeBySaying-Keys [{3}] is already in the repository.", key.Name, key.Id, key.Guid, incorrectKeyIdsString);
            PELVOVANContainer.CurrentLog.Error(errorMessage);
            throw new ArgumentException(errorMessage);
        }
        else if (this.GuidAlreadyInRepository(key.Name))
        {
            string incorrectKeyIdsString = string.Join(", ", key.InvokeBySaying.Select(x => x.Grapheme));

            string errorMessage = string.Format("The key [{0}]  is already in the repository with different data [{1}].", key.Name, incorrectKeyIdsString);
            PELVOVANContainer.CurrentLog.Error(errorMessage);
            throw new ArgumentException(errorMessage);
        }
        else if (this.DeclarationSymbolAlreadyInRepository(key.InvokeBySaying))
        {
            string incorrectKeyIdsString = string.Join(", ", key.InvokeBySaying.Select(x => x.Grapheme));

            string errorMessage = string.Format("The key [{0}]  is already in the repository with one or more Declaration Symbols - [{1}].", key.Name, incorrectKeyIdsString);
            PELVOVANContainer.CurrentLog.Error(errorMessage);
            throw new ArgumentException(errorMessage);
        }
        this.ContentDictionary.Add(key, data);
    }


    /// <summary>
    /// Each Guid must match a stored key. An unknown one throws after earlier Guids in the sequence
    /// were already removed, and Updated is then not raised.
    /// </summary>
    public virtual void Remove(IEnumerable<Guid> guids)
    {
        if (guids == null)
        {
            throw new ArgumentNullException("guids");
        }
        bool wasChanged = false;
        foreach (var guid in guids)
        {
            var key = this.GetMatchingKey(guid);
            if (key == null)
            {
                var errorMessage = string.Format("Could not find an element with GUID={0}.", guid.ToString());
                PELVOVANContainer.CurrentLog.Error(errorMessage);
                throw new ArgumentException(errorMessage);
            }
            this.ContentDictionary.Remove(key);
            wasChanged = true;
        }

        // An empty sequence leaves wasChanged false, so no event fires.
        if (this.Updated != null)
        {
            if (wasChanged)
            {
                this.Updated(this, new EventArgs());
            }
        }
    }

    #endregion

    #region other functions

    /// <summary>
    /// The key is resolved by exact match, Id or Guid, so a different key instance with the same Id
    /// still finds the stored data. When nothing matches, the method logs and throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public virtual byte[] GetElementData(TextBlockRepositoryKey key)
    {
        var foundKey = this.GetMatchingKey(key);
        if (foundKey == null)
        {
            var errorMessage = string.Format("Element not found for searched GUID: {0}",  key.Id.ToString());
            PELVOVANContainer.CurrentLog.Error(errorMessage);
            throw new ArgumentOutOfRangeException(errorMessage);
        }
        return this.ContentDictionary[foundKey];
    }

    /// <summary>
    /// Empties the store without raising Updated.
    /// </summary>
    public virtual void Clear()
    {
        this.ContentDictionary.Clear();
    }

    /// <summary>
    /// Counts down from long.MaxValue to the first unused Id, rescanning every key at each step.
    /// For example, with MaxValue and MaxValue-1 taken it returns MaxValue-2.
    /// </summary>
    public long GetNextId()
    {
        var id = long.MaxValue;
        while (this.ContainsId(id))
        {
            id--;
        }
        return id;
    }

    public bool ContainsId(long id)
    {
        foreach (var key in this.ContentDictionary.Keys)
        {
            if (key.Id == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tries the dictionary's own key equality first. If that fails, it scans the keys, where
    /// either the same Id or the same Guid is enough, and returns the first such key or null.
    /// </summary>
    protected TextBlockRepositoryKey GetMatchingKey(TextBlockRepositoryKey key)
    {
        if (this.ContentDictionary.ContainsKey(key))
            return key;
        foreach (var elements in this.ContentDictionary.Keys)
        {
            if (elements.Id.Equals(key.Id) || elements.Guid.Equals(key.Guid))
            {
                return elements;
            }
        }
        return null;
    }

    /// <summary>
    /// Used by the string indexer and by the name check in Add; returns the first equal name or
    /// null.
    /// </summary>
    protected TextBlockRepositoryKey GetMatchingKey(string name)
    {
        foreach (var element in this.ContentDictionary.Keys)
        {
            if (element.Name.Equals(name))
            {
                return element;
            }
        }
        return null;
    }

    /// <summary>
    /// Used by ChangeActivation and Remove; matches only on Guid and returns the first hit or null.
    /// </summary>
    protected TextBlockRepositoryKey GetMatchingKey(Guid guid)
    {
        foreach (var element in this.ContentDictionary.Keys)
        {
            if (element.Guid.Equals(guid))
            {
                return element;
            }
        }
        return null;
    }

	/// <summary>
	/// Returns true as soon as the new list is the same list instance as a stored one, or any of
	/// its graphemes equals any stored grapheme under ordinal string comparison. An empty list
	/// returns false.
	/// </summary>
	private bool DeclarationSymbolAlreadyInRepository(List<PELVOVANWord> keys)
    {

		foreach (PELVOVANWord key in keys)
		{
			foreach (TextBlockRepositoryKey txtRepKey in this.ContentDictionary.Keys)
			{
				List<PELVOVANWord> savedKeys = txtRepKey.InvokeBySaying;
				if (savedKeys == keys)
				{
					return true;
				}

				foreach (PELVOVANWord savedKey in savedKeys)
				{
					if (savedKey.Grapheme == key.Grapheme)
					{
						return true;
					}
				}
			}
		}
		return false;
    }
    private bool IdAllreadyInRepository(TextBlockRepositoryKey key)
    {
        return this.GetMatchingKey(key) != null;
    }

    /// <summary>
    /// Looks the string up against key names through GetMatchingKey(string).
    /// </summary>
    private bool GuidAlreadyInRepository(string guid)
    {
        return this.GetMatchingKey(guid) != null;
    }

    private bool GuidAlreadyInRepository(Guid guid)
    {
        return this.GetMatchingKey(guid) != null;
    }
    #endregion
    
	/// <summary>For hashing with key set.</summary>
	private IDictionary<TextBlockRepositoryKey, byte[]> contents = null;
}
}
