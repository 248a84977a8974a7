/*
 * Builds a group for a code-defined keyword, with one TestActionProcessor child per keyword
 * action, in the actions' order.
 */
using NorbeRio.SyraDex;

internal class SuiteActionLoader : ActionGroupProcessor
{
    private CodeKeyword _keyword;

    public SuiteActionLoader(BaseProcessor owner, CodeKeyword keyword, bool topLevel)
        : base(owner, topLevel)
    {
        this._keyword = keyword;
        foreach (TestAction action in _keyword.actions)
        {
            AddChild(new TestActionProcessor(this, action));
        }
    }
}
