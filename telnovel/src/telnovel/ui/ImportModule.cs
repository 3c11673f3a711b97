using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;

namespace telnovel.ui
{
    /// <summary>
    /// MEF import catalog for the language dictionaries
    /// </summary>
    public class ImportModule
    {
        /// <summary>
        /// MEF fills this with every exported ResourceDictionary, each created lazily alongside its
        /// metadata.
        /// </summary>
        [ImportMany(typeof(ResourceDictionary))]
        public IEnumerable<Lazy<ResourceDictionary, IDictionary<string, object>>> ResourceDictionaryList { get; set; }
    }
}
