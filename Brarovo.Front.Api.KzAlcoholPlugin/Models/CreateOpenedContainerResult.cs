using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Models
{
    /// <summary>
    /// Результат регистрации открытой емкости.
    /// </summary>
    internal sealed class CreateOpenedContainerResult
    {
        /// <summary>
        /// Создаёт результат для внутреннего использования.
        /// </summary>
        /// <param name="isSuccess">Признак успешной регистрации.</param>
        /// <param name="error">Причина отказа.</param>
        private CreateOpenedContainerResult(bool isSuccess, OpenedContainerRegistrationError error)
        {
            // The constructor is private, so only Success and Failure create instances. This keeps
            // the two fields consistent: a success always has None, and a failure never does.
            IsSuccess = isSuccess;
            Error = error;
        }

        /// <summary>
        /// Признак успешной регистрации.
        /// </summary>
        public bool IsSuccess { get; }

        /// <summary>
        /// Причина отказа в регистрации.
        /// </summary>
        public OpenedContainerRegistrationError Error { get; }

        /// <summary>
        /// Возвращает успешный результат регистрации.
        /// </summary>
        /// <returns>Успешный результат.</returns>
        public static CreateOpenedContainerResult Success()
        {
            return new CreateOpenedContainerResult(
                true,
                OpenedContainerRegistrationError.None);
        }

        /// <summary>
        /// Возвращает результат отказа с указанной причиной.
        /// </summary>
        /// <param name="error">Причина отказа.</param>
        /// <returns>Результат отказа.</returns>
        /// <exception cref="ArgumentException">Причина отказа не указана.</exception>
        public static CreateOpenedContainerResult Failure(OpenedContainerRegistrationError error)
        {
            // None is reserved for success. Rejecting it here means every failed result carries a
            // concrete reason that can be mapped to a message.
            if (error == OpenedContainerRegistrationError.None)
            {
                throw new ArgumentException(
                    "Причина отказа не может быть None.",
                    nameof(error));
            }

            return new CreateOpenedContainerResult(false, error);
        }
    }
}
