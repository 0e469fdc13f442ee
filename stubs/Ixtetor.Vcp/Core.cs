// Stand-in for the Ixtetor.Vcp framework: string extensions, argument checks, business
// exceptions and the application's name.
using System.Diagnostics.CodeAnalysis;

namespace System
{
    public static class VcpStringExtensions
    {
        public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string? str) => string.IsNullOrWhiteSpace(str);

        public static bool IsNullOrEmpty([NotNullWhen(false)] this string? str) => string.IsNullOrEmpty(str);
    }
}

namespace Ixtetor.Vcp
{
    using System;

    public static class Check
    {
        public static T NotNull<T>(T value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            return value;
        }

        public static string NotNullOrWhiteSpace(string? value, string parameterName, int maxLength = int.MaxValue)
        {
            if (value.IsNullOrWhiteSpace())
            {
                throw new ArgumentException($"{parameterName} must not be null, empty or white space.", parameterName);
            }

            if (value.Length > maxLength)
            {
                throw new ArgumentException($"{parameterName} must be at most {maxLength} characters long.", parameterName);
            }

            return value;
        }
    }

    /// <summary>
    /// An error of the business rules, told apart by its code; its data fills the placeholders of
    /// the code's localized text.
    /// </summary>
    public class BusinessException(string? code = null, string? message = null) : Exception(message)
    {
        public string? Code { get; } = code;

        public BusinessException WithData(string name, object? value)
        {
            Data[name] = value;
            return this;
        }
    }

    public interface IApplicationInfoAccessor
    {
        string ApplicationName { get; }
    }

    internal class ApplicationInfoAccessor(string applicationName) : IApplicationInfoAccessor
    {
        public string ApplicationName { get; } = applicationName;
    }
}
