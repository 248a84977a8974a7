/*
 * A named collection of keyword definitions that are implemented in code.
 */
using System.Collections.Generic;
namespace NorbeRio.SyraDex {
    public interface IKeywordLibrary {
        string Name { get; }
        IEnumerable<CodeDefinedKeywordDefinition> Keywords { get; }
    }
}
