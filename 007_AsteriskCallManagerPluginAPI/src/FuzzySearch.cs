/*
 * Scores how well a search term matches a person by taking the best FuzzySharp partial-ratio match
 * against the first name, the last name, the company and every phone number.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using AsteriskCallManagerPluginAPI.SearchResults;
using FuzzySharp;

namespace AsteriskCallManagerPluginAPI
{
    public static class FuzzySearch
    {
        public static double CalculateScore(string searchTerm, PersonSearchResult person)
        {
            double[] scores = {0, 0, 0, 0, 0}; // FirstName, LastName, CompanyName

            // Names are weighted by 1.2, so a 90 match on a last name scores 108 and beats a
            // perfect 100 company match.
            scores[0] = Fuzz.PartialRatio(searchTerm, person.FirstName) * 1.2;
            scores[1] = Fuzz.PartialRatio(searchTerm, person.LastName) * 1.2;
            scores[2] = Fuzz.PartialRatio(searchTerm, person.CompanyName);

            const string onlyPhoneDigitsAndPlusPattern = @"[^\d|+]*";

            // Example: "+1 555-0100" becomes "+15550100", while stored numbers only lose their
            // hyphens before comparing.
            var searchTermNumber = Regex.Replace(searchTerm, onlyPhoneDigitsAndPlusPattern, string.Empty);

            var numbers = new[]
            {
                person.Business, person.Cell, person.Custom1, person.Custom2, person.Custom3, person.Custom4,
                person.Fax, person.Home, person.Other
            };

            var numberScores = new double[numbers.Length];

            for (var i = 0; i < numbers.Length; i++)
            {
                var number = numbers[i];

                if (number != null)
                    numberScores[i] = Fuzz.PartialRatio(searchTermNumber, number.Replace("-", ""));
                else
                    numberScores[i] = 0;
            }

            scores[3] = numberScores.Max();

            return scores.Max();
        }
    }
}
