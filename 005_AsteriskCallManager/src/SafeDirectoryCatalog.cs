using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Reflection;
using global::System.ComponentModel.Composition;
using global::System.IO;
using global::System.ComponentModel.Composition.Primitives;
using System.Collections.ObjectModel;

namespace AsteriskCallManager
{
    public class SafeDirectoryCatalog : ComposablePartCatalog
    {
        /// <summary>
        /// A list of Exception Type names that were encountered while loading plugins. This way
        /// we know we're not crazy after debugging happens and stuff.
        /// </summary>
        public List<string> LoadExceptionTypeNames = new();

        private ObservableCollection<ComposablePartDefinition> _Parts = new ObservableCollection<ComposablePartDefinition>();

        /// <summary>
        /// The parts are exposed as a LINQ-to-objects view over _Parts, so later changes to _Parts
        /// show up in later enumerations.
        /// </summary>
        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                var parts = from part in _Parts
                            select part;
                return parts.AsQueryable();
            }
        }

    }
}
