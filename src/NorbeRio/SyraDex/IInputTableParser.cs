/*
 * Supplies the root test suite and loads each suite's case data.
 */
namespace NorbeRio.SyraDex {
    public interface IInputTableParser {
        IInputTestSuite GetStartupSuite();
        TestCaseDatabase LoadSuiteData(IInputTestSuite suite);
    }
}
