namespace JALRATO.BO.Rules
{
    /// <summary>The calculation rules a business object runs after one of its properties changed.</summary>
    public static class CalculationRules
    {
        /// <summary>Runs the calculation rules configured for the property. This application configures none, so nothing is calculated.</summary>
        public static void Calculator(object pBO, string pPropertyName)
        {
        }
    }
}
