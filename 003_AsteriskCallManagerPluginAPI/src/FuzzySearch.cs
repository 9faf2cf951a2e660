/*
 * Scores how well a search term matches a person, for ranking search results.
 */
using AsteriskCallManagerPluginAPI.SearchResults;
using FuzzySharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AsteriskCallManagerPluginAPI
{
    public static class FuzzySearch
    {
        public static double CalculateScore(string searchTerm, PersonSearchResult person)
        {
            double headerScore = Process.ExtractOne(searchTerm.ToLower(), new List<string>() { person.Header?.ToLower() ?? string.Empty }).Score;
            double subheaderScore = Process.ExtractOne(searchTerm.ToLower(), new List<string>() { person.Subheader?.ToLower() ?? string.Empty }).Score * 0.8;
            bool matchesNumber = searchTerm.All(char.IsNumber) && (person.PhoneNumbers.Any(o => o.Number.StartsWith(searchTerm)) || person.PhoneNumbers.Any(o => o.Number.EndsWith(searchTerm)));
            // The header scores up to 100, the subheader up to 80, and an all-digit term at the
            // start or end of any phone number adds 100: header 90 and subheader 50 give 90 + 40 =
            // 130, or 230 with a number match.
            return subheaderScore + headerScore + (matchesNumber ? 100 : 0);
        }
    }
}
