/*
 * Reads the text value of C# string literals, replaces literals with other expressions, and
 * proposes resource property names for a literal. GetValueSafety and GetValue take the
 * compile-time string constant and unescape it according to whether the literal text begins with
 * @" or ". GetValueSafety turns an UnrecognizedEscapeSequence into null, which
 * IsValidStringLiteral uses to reject a literal. Name suggestions combine three sources (the
 * assignment target, the enclosing declarations and the words of the string), each expanded into
 * suffix joins by GetNames.
 */
using System;
using System.Collections.Generic;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.CSharp.Util;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Shell.Progress;
using JetBrains.ReSharper.Util;

namespace FENLAVIA.ReSharperPlugin.Utils
{   
    public static class StringLiteralUtil
    {
        /// <summary>
        /// Returns string.Empty when the expression is null, invalid or not a string constant, and
        /// the unescaped value otherwise. It returns null when an UnrecognizedEscapeSequence is
        /// thrown inside, so callers treat null as an unusable literal, while an empty result can
        /// mean either an empty literal or no string at all. Text beginning with neither prefix
        /// keeps the constant value unchanged.
        /// </summary>
        public static string GetValueSafety(this ICSharpExpression literal)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralUtil::GetValueSafety");
                if (literal != null && literal.IsValid())
                {
                    ConstantValue value = literal.CompileTimeConstantValue();

                    if (value.IsString())
                    {
                        string literalText = literal.GetText();
                        string literalValue = value.StringValue();

                        if (literalText.StartsWith("@\""))
                        {
                            literalValue = StringLiteralConverter.UnescapeVerbatimLiteral(literalValue, 0, 0);   
                        }
                        else if (literalText.StartsWith("\""))
                        {
                            literalValue = StringLiteralConverter.UnescapeLiteral(literalValue, 0, 0);
                        }

                        return literalValue;
                    }
                }

                return string.Empty;
            }
            catch (UnrecognizedEscapeSequence)
            {
                return null;
            }
            finally
            {
                Logger.EndEvent();  
            }
        }

        /// <summary>
        /// Same as GetValueSafety, except that an UnrecognizedEscapeSequence is not caught and
        /// reaches the caller.
        /// </summary>
        public static string GetValue(ICSharpExpression literal)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralUtil::GetValue");
                if (literal != null && literal.IsValid())
                {
                    ConstantValue value = literal.CompileTimeConstantValue();

                    if (value.IsString())
                    {
                        string literalText = literal.GetText();
                        string literalValue = value.StringValue();

                        if (literalText.StartsWith("@\""))
                        {
                            literalValue = StringLiteralConverter.UnescapeVerbatimLiteral(literalValue, 0, 0);
                        }
                        else if (literalText.StartsWith("\""))
                        {
                            literalValue = StringLiteralConverter.UnescapeLiteral(literalValue, 0, 0);
                        }

                        return literalValue;
                    }
                }

                return string.Empty;
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// Does nothing when either argument is null. The C# file is resolved from the literal
        /// before ReplaceBy, and usings are then optimized over the document range of the passed
        /// expression.
        /// </summary>
        public static void ReplaceStringLiteral(this ILiteralExpression stringLiteral, ICSharpExpression expression)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralUtil::ReplaceStringLiteral");

                if (stringLiteral != null && expression != null)
                {
                    PsiManager manager = stringLiteral.GetManager();
                    ICSharpFile file = manager.GetPsiFile(stringLiteral.GetContainingFile().ProjectItem) as ICSharpFile;

                    stringLiteral.ReplaceBy(expression);
                    OptimizeUsings2.Optimize(file, expression.GetDocumentRange(), true, false, NullProgressIndicator.INSTANCE);
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// Merges the three suggestion sources into one set, so a name produced by more than one
        /// source appears once; the array's order is that of the set's enumeration.
        /// </summary>
        public static string[] GetPropertyNameSuggestions(this ILiteralExpression stringLiteral)
        {
            HashSet<string> suggestions = new HashSet<string>(20);

            suggestions.AddAll(GetSuggestionsFromReferences(stringLiteral));
            suggestions.AddAll(GetSuggestionsFromDeclarations(stringLiteral));
            suggestions.AddAll(GetSuggestionsFromString(stringLiteral));

            return suggestions.ToArray();
        }

        /// <summary>
        /// Only the nearest enclosing assignment is used: its destination text is split as a
        /// qualified name, and each suffix join becomes a candidate. Without an assignment, the
        /// result is empty.
        /// </summary>
        private static ICollection<string> GetSuggestionsFromReferences(ILiteralExpression stringLiteral)
        {
            HashSet<string> suggestions = new HashSet<string>();

            IAssignmentExpression assignment = stringLiteral.GetContainingElement<IAssignmentExpression>(false);

            if (assignment != null)
            {
                var text = assignment.Dest.GetText();
                string[] destinationFQ = JetBrains.ReSharper.Util.StringUtil.SplitFQName(text);

                return SortByLength(GetNames(destinationFQ));
            }

            return suggestions;
        }

        private static ICollection<string> GetSuggestionsFromDeclarations(ILiteralExpression stringLiteral)
        {
            HashSet<string> suggestions = new HashSet<string>(2);

            suggestions.AddAll(GetSuggestionsFromDeclaration<ILocalVariableDeclaration>(stringLiteral));
            suggestions.AddAll(GetSuggestionsFromDeclaration<IPropertyDeclaration>(stringLiteral));

            return SortByLength(suggestions);
        }

        /// <summary>
        /// Orders candidates by ascending length, so shorter names come first; List.Sort does not
        /// keep the input order among equal lengths.
        /// </summary>
        private static ICollection<string> SortByLength(ICollection<string> items)
        {
            List<string> suggestions = new List<string>(items);
            suggestions.Sort((x, y) => (x.Length.CompareTo(y.Length)));

            return suggestions;
        }

        /// <summary>
        /// Starts at the nearest enclosing T and walks outward through enclosing declarations,
        /// prefixing each capitalized name. For a property Name whose next enclosing declaration is
        /// a class Person, this yields Name and then PersonName.
        /// </summary>
        private static ICollection<string> GetSuggestionsFromDeclaration<T>(ILiteralExpression stringLiteral) where T : IDeclaration
        {
            HashSet<string> suggestions = new HashSet<string>(2);
            string suggestion = string.Empty;

            for (IDeclaration declaration = stringLiteral.GetContainingElement<T>(false); declaration != null; declaration = declaration.GetContainingElement<IDeclaration>(false))
            {
                suggestion = JetBrains.ReSharper.Util.StringUtil.Capitalize(declaration.DeclaredName) + suggestion;
                suggestions.Add(suggestion);
            }

            return suggestions;
        }

        /// <summary>
        /// Null (an unrecognized escape) and empty values give no suggestions; otherwise each word
        /// is capitalized before the suffix joins are built.
        /// </summary>
        private static ICollection<string> GetSuggestionsFromString(ILiteralExpression stringLiteral)
        {
            string literalValue = StringLiteralUtil.GetValueSafety(stringLiteral);

            if (string.IsNullOrEmpty(literalValue))
            {
                return EmptyArray<string>.Instance;
            }

            string[] words = StringUtil.GetWords(literalValue);

            for (int i = 0; i < words.Length; i++)
            {
                words[i] = JetBrains.ReSharper.Util.StringUtil.Capitalize(words[i]);
            }

            return SortByLength(GetNames(words));
        }

        /// <summary>
        /// Joins every suffix of the word list: for Hello, World, Again it yields HelloWorldAgain,
        /// WorldAgain and Again, with repeats collapsed by the set.
        /// </summary>
        private static ICollection<string> GetNames(string[] words)
        {
            HashSet<string> names = new HashSet<string>(words.Length);

            for (int i = 0; i < words.Length; i++)
            {
                names.Add(string.Join(string.Empty, words, i, words.Length - i));
            }

            return names;
        }

        /// <summary>
        /// Resource properties are not compile-time constants, so literals in attribute arguments
        /// or const declarations, where C# requires constants, are rejected. Literals with an
        /// unrecognized escape are rejected as well.
        /// </summary>
        public static bool IsValidStringLiteral(ICSharpExpression stringLiteral)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralUtil::IsValidStringLiteral");
                
                if (IsStringLiteral(stringLiteral))
                {
                    return GetValueSafety(stringLiteral) != null &&
                           stringLiteral.GetContainingElement<IAttribute>(false) == null &&
                           stringLiteral.GetContainingElement<IConstantDeclaration>(false) == null;
                }

                return false;
            }
            finally
            {
                Logger.EndEvent();  
            }            
        }

        public static bool IsStringLiteral(ICSharpExpression expression)
        {
            return expression != null &&
                   expression.IsValid() &&
                   expression.CompileTimeConstantValue().IsString();
        }

        /// <summary>
        /// IsStringLiteral rules out the non-string cases in which GetValueSafety also returns
        /// string.Empty, leaving only literals whose value is empty.
        /// </summary>
        public static bool IsEmptyLiteral(ILiteralExpression literal)
        {
            return IsStringLiteral(literal) && string.Empty == GetValueSafety(literal);
        }

        /// <summary>
        /// Gives the index of the first content character in the literal text: 2 after the @" of a
        /// verbatim literal such as @"abc", otherwise 1 after the opening quote.
        /// </summary>
        public static int GetStringStartOffset(ILiteralExpression expression)
        {
            string literalText = expression.GetText();

            if (literalText.StartsWith("@\""))
            {
                return 2;
            }

            return 1;
        }
    }
}
