using System;
using System.Collections.Generic;

namespace PELVOVAN.Internal.Core.Interfaces
{
    /// <summary>
    /// Something the user can navigate to by voice: its id, its name and the commands that reach it.
    /// </summary>
    public interface INavigableItem
    {
        Guid Id { get; }

        string Name { get; }

        IEnumerable<string> Commands { get; }
    }
}
