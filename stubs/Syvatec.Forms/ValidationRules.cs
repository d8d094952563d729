// Stand-in for the vendor's validation rules: a value with its checks, and the GTIN barcode check.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syvatec.Forms.ViewModels;

namespace Syvatec.Forms.ValidationRules
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }
        bool Check(T value);
    }

    /// <summary>GTIN-8, -12, -13 or -14: digits only, with the right check digit.</summary>
    public class GTINBarcodeRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            var code = value?.ToString();
            if (code == null || !new[] { 8, 12, 13, 14 }.Contains(code.Length) || !code.All(char.IsDigit))
                return false;
            var sum = 0;
            for (int i = code.Length - 2, weight = 3; i >= 0; i--, weight = 4 - weight)
                sum += (code[i] - '0') * weight;
            return (10 - sum % 10) % 10 == code[code.Length - 1] - '0';
        }
    }

    public class ValidatableObject<T> : BaseViewModel
    {
        T value;
        string label, error;

        public List<IValidationRule<T>> Validations { get; } = new List<IValidationRule<T>>();
        public T Value { get => value; set => SetProperty(ref this.value, value); }
        public string Label { get => label; set => SetProperty(ref label, value); }
        public string Error { get => error; private set { SetProperty(ref error, value); OnPropertyChanged(nameof(HasError)); } }
        public bool HasError => !string.IsNullOrEmpty(Error);

        public async Task<bool> Validate()
        {
            Error = Validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage).FirstOrDefault();
            return !HasError;
        }
    }
}
