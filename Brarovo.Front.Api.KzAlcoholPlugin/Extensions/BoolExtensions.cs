namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
    public static class BoolExtensions
    {
        /// <summary>
        /// Значение Boolean в boxed виде (true или false), кешируемое для переиспользования.
        /// </summary>
        /// <param name="value">Логическое значение для конвертации.</param>
        /// <returns>Boxed значение true или false из кеша.</returns>
        public static object ToBoxedBool(this bool value)
        {
            // This returns one of two cached boxes, so repeated calls do not allocate a new boxed
            // bool each time.
            return value ? TrueValue : FalseValue;
        }

        private static readonly object TrueValue = true;
        private static readonly object FalseValue = false;
    }
}
