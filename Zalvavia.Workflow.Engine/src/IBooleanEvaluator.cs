namespace Zalvavia.Workflow.Engine
{
    // this interface should be used to evaluate conditions and/or expressions that return a boolean result
    public interface IBooleanEvaluator
    {
        // evaluate an expression and return true or false depending on the result of the condition
        bool Evaluate(string expression);
    }

}
