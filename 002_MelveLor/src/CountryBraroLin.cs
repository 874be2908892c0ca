/*
 * Serializable pair of country code and name; the constructor takes the code first, then the name.
 */
using System;

namespace MelveLor
{
        [Serializable]
    public class CountryBraroLin
    {
        public string countryName = string.Empty;
        public string countryCode = string.Empty;

        public CountryBraroLin(string code, string name)
        {
            countryName = name;
            countryCode = code;
        }
    }
}
