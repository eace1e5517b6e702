namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using PELVOVAN.Internal.Core.Interfaces;

    /// <summary>
    /// Navigable items are navigable by voice within a supported display context.
    /// </summary>
    [Serializable]
    public class NavigableItem : INavigableItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigableItem"/> class.
        /// </summary>
        public NavigableItem()
        {
        }

        /// <summary>
        /// Gets or sets the Id.
        /// This is usually (but not necessarily) the unique name of the UI element. In cases where we construct a tabular structure
        /// with a range of alternate labels (HTML) or where a table doesn't naturally exist (where rows are 
        /// contained in a sub-element or rows container element), then we need a common Id for a set of alternate labels.
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// This is the name of the UI element
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        public EditModes EditMode { get; set; }

        /// <summary>
        /// Gets or sets name of the text control.
        /// </summary>
        /// <value>The name of the text control.</value>
        public string TextControlName { get; set; }

        /// <summary>
        /// Gets or sets the spoken as.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Serialization functionality needs the setter")]
        public List<string> SpokenAs { get; set; }

        /// <summary>
        /// Gets or sets commands for this item. Returns SpokenAs list if not set.
        /// </summary>
        public IEnumerable<string> Commands
        {
            // Commands and SpokenAs share one list, so reading Commands returns SpokenAs.
            get { return this.SpokenAs; }
            set
            {
                // A null assignment is ignored and keeps the current SpokenAs; any other value is
                // copied into a new list.
                if (value != null)
                {
                    this.SpokenAs = value.ToList();
                }
            }
        }
    }
}
