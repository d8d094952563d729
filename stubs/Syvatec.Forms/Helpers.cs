// Stand-in for the vendor's helpers and converters that the LantaVel code and XAML name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syvatec.Forms.Helpers
{
    public class AsyncParallelOptions
    {
        public bool FailImmediately { get; set; }
        public int MaxDegreeOfParallelism { get; set; } = 1;
    }

    public static class SyvatecHelpers
    {
        /// <summary>Runs body for each item, at most MaxDegreeOfParallelism at a time; with FailImmediately off, every item runs and the first failure is thrown at the end.</summary>
        public static async Task ForEachAsync<T>(IEnumerable<T> source, Func<T, Task> body, AsyncParallelOptions options)
        {
            var gate = new SemaphoreSlim(Math.Max(1, options.MaxDegreeOfParallelism));
            var errors = new List<Exception>();
            await Task.WhenAll(source.ToList().Select(async item =>
            {
                await gate.WaitAsync();
                try { await body(item); }
                catch (Exception e) when (!options.FailImmediately) { lock (errors) errors.Add(e); }
                finally { gate.Release(); }
            }));
            if (errors.Count > 0)
                throw errors[0];
        }
    }
}

namespace Syvatec.Forms.Converters
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class StringToUpperCaseStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString().ToUpper();
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }
}
