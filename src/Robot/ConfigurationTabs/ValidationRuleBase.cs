/*
 * Base WPF validation rule that runs the derived two-argument Validate and mirrors its outcome
 * into the bound data item's ErrorMessages dictionary, keyed by the resolved source property name:
 * a valid result removes that key, and an invalid one adds it or overwrites it with the error
 * text.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zallevia.Robotics.Robot.ConfigurationTabs{
    
    public abstract class ValidationRuleBase : ValidationRule{
        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner){
            ValidationResult result = Validate(value, cultureInfo);

            BindingExpression exp = (BindingExpression)owner;

            string propertyName = exp.ResolvedSourcePropertyName;

            string errorMessage = result.ErrorContent as string;

            ICustomErrorMessages provider = exp.DataItem as ICustomErrorMessages;

            if (result == ValidationResult.ValidResult){
                if (provider?.ErrorMessages != null && provider.ErrorMessages.ContainsKey(propertyName)){
                    provider.ErrorMessages.Remove(propertyName);
                }

                return result;
            }

            // When the data item does not implement ICustomErrorMessages, or has no dictionary,
            // the result is returned without recording anything.
            if (provider?.ErrorMessages == null){
                return result;
            }

            if (!provider.ErrorMessages.ContainsKey(propertyName)){
                provider.ErrorMessages.Add(propertyName, errorMessage);
            }
            else{
                provider.ErrorMessages[propertyName] = errorMessage;
            }

            return result;
        }
    }
}
