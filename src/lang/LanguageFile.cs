/*
 * Parses language XML into a dictionary keyed by ids from LanguageMappingConstants.mapping, and
 * builds a resource file name from a culture. parseLanguage needs exactly one language element and
 * returns its locale attribute through the out parameter. Every string element needs name and
 * value attributes, and its name must be in the mapping; otherwise ArgumentException is thrown, as
 * it is for malformed XML. createLanguageFileName turns the culture's two-letter language into a
 * number from 0 to 4, with 0 as the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace seldelio.sm3.lang {
    class LanguageFile {
        private const string LANGUAGE_FILE_NAME_PREFIX = "LanguageResourceSM_";
        private const string LANGUAGE_FILE_NAME_SUFFIX = ".tlv";
        private const string LANGUAGE_ELEMENT_NAME = "language";
        private const string STRING_ELEMENT_NAME = "string";
        private const string NAME_ATTRIBUTE_NAME = "name";
        private const string LOCALE_ATTRIBUTE_NAME = "locale";
        private const string VALUE_ATTRIBUTE_NAME = "value";
        private const string COMMENT_ATTRIBUTE_NAME = "comment";

        public static Dictionary<string, string> parseLanguage(string language, out string locale) {
            var mapping = new Dictionary<string, string>();
            var doc = new XmlDocument();

            try {
                doc.LoadXml(language);
                // GetElementsByTagName searches the whole document, so language elements at any
                // depth count toward the single-node rule.
                var languageNodes = doc.GetElementsByTagName(LANGUAGE_ELEMENT_NAME);

                if(languageNodes.Count != 1) {
                    throw new ArgumentException("0 or more than 1 language node found!");
                }

                // If the locale attribute is missing, the indexer returns null and reading Value
                // throws a NullReferenceException, which the XmlException handler does not catch.
                locale = languageNodes[0].Attributes[LOCALE_ATTRIBUTE_NAME].Value;

                var stringNodes = doc.GetElementsByTagName(STRING_ELEMENT_NAME);

                // String elements are collected from anywhere in the document, not only from under
                // the language element.
                foreach (XmlNode node in stringNodes) {
                    var nodeAttribs = node.Attributes;

                    var idAttrib = nodeAttribs[NAME_ATTRIBUTE_NAME];

                    if(idAttrib == null) {
                        throw new ArgumentException("Invalid language string: attribute 'name' missing");
                    }

                    var valueAttrib = nodeAttribs[VALUE_ATTRIBUTE_NAME];

                    if(valueAttrib == null) {
                        throw new ArgumentException("Invalid language string: attribute 'value' missing");
                    }

                    var originalId = idAttrib.Value;
                    var value = valueAttrib.Value;

                    string mappedId;

                    if(LanguageMappingConstants.mapping.TryGetValue(originalId, out mappedId)) {
                        // Dictionary.Add throws ArgumentException when a mapped id is already
                        // present, so a duplicate name is rejected rather than overwritten.
                        mapping.Add(mappedId, value);
                    } else {
                        throw new ArgumentException("Mapping id not found for " + originalId);
                    }
                }
            } catch(XmlException e) {
                // Only XML syntax errors are rewrapped here; the ArgumentExceptions thrown above
                // pass through unchanged.
                throw new ArgumentException("Invalid language string: " + e.Message, e);
            }

            return mapping;
        }

        public static string createLanguageFileName(string locale) {
            // GetCultureInfo throws CultureNotFoundException for an unknown locale name.
            var cultureInfo = CultureInfo.GetCultureInfo(locale);

            var languageLocal = 0;

            var lang = cultureInfo.TwoLetterISOLanguageName;

            // For example, locale "de-CH" gives language "de" and file name
            // LanguageResourceSM_1.tlv. An unlisted language such as "nl" falls back to 0, the
            // same as English.
            switch(lang) {
            case "en":
                // default
                languageLocal = 0;
                break;
            case "de":
                languageLocal = 1;
                break;
            case "fr":
                languageLocal = 2;
                break;
            case "it":
                languageLocal = 3;
                break;
            case "es":
                languageLocal = 4;
                break;
            default:
                languageLocal = 0;
                break;
            }

            return LANGUAGE_FILE_NAME_PREFIX + languageLocal + LANGUAGE_FILE_NAME_SUFFIX;
        }
    }
}
