/*
 * Describes a node in the input suite tree, which may contain nested child suites.
 */
using System.Collections.Generic;

namespace NorbeRio.SyraDex {
    public interface IInputTestSuite {
        string Name { get; }
        string Source { get; }
        bool HasChildren { get; }
        IEnumerable<IInputTestSuite> EnumerateChildren { get; }
    }
}
