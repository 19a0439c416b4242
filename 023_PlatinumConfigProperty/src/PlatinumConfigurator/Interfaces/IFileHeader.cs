/*
 * File header contract; Datetime is nullable and read-only here, while path, author and
 * configurator version can also be set.
 */
using System;

namespace Peldenor.Configuration.Platinum
{
    public interface IFileHeader
    {
        string FullPath { get; set; }
        DateTime? Datetime { get; }
        string Author { get; set; }
        string ConfiguratorVersion { get; set; }
    }
}
