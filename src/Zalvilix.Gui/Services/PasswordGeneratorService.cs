/*
 * Generates a random password from a pool built out of the selected character classes.
 */
using Zalvilix.Gui.Models;
using System.Security.Cryptography;
using System.Text;

namespace Zalvilix.Gui.Services;

public sealed class PasswordGeneratorService
{
    public string Generate(PasswordGenerationOptions options)
    {
        var characters = string.Empty;
        if (options.IncludeUppercase)
        {
            characters += options.ExcludeSimilarCharacters
                ? "ABCDEFGHJKLMNPQRSTUVWXYZ"
                : "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        }

        if (options.IncludeLowercase)
        {
            characters += options.ExcludeSimilarCharacters
                ? "abcdefghijkmnopqrstuvwxyz"
                : "abcdefghijklmnopqrstuvwxyz";
        }

        if (options.IncludeDigits)
        {
            characters += options.ExcludeSimilarCharacters
                ? "23456789"
                : "0123456789";
        }

        if (options.IncludeSymbols)
        {
            characters += "!@#$%^&*-_=+?";
        }

        // With no class selected, a fixed lowercase-and-digit pool is used, so the modulo below
        // never divides by zero.
        if (string.IsNullOrEmpty(characters))
        {
            characters = "abcdefghijkmnopqrstuvwxyz23456789";
        }

        var buffer = new byte[options.Length];
        RandomNumberGenerator.Fill(buffer);
        var builder = new StringBuilder(options.Length);
        for (var index = 0; index < options.Length; index++)
        {
            // Each random byte is mapped into the pool by remainder. For example, digits only with
            // ExcludeSimilarCharacters give an 8-character pool, and byte 203 picks index 203 % 8
            // = 3, the character '5'.
            builder.Append(characters[buffer[index] % characters.Length]);
        }

        return builder.ToString();
    }
}
