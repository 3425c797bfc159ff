/*
 * Describes one column of a data list: its stored name, simplified name, CLR type and position,
 * whether it is required or generated, and the access levels needed to read or change it. Equality
 * and hashing use only Name. IsValid checks the simplified name against ColumnStandardizer.
 * DisplayName turns the simplified name into a title-cased label, where a two-part 'Prefix_Field'
 * name shows only the field part and ' Or ' becomes ' / '.
 */
using Humanizer;
using System;

namespace TELTATRO.CRUD.Core
{
    public class ColumnDefinition : IColumnDefinition, IEquatable<ColumnDefinition>
    {
        public string Name { get; }

        public Type Type { get; }

        public int ColumnNumber { get; }

        public bool IsGenerated { get; }

        public bool IsRequired { get; }

        public int RequiredAccessLevelForRead { get; }

        public int RequiredAccessLevelForModify { get; }

        public string SimplifiedName { get; }

        public string DisplayName => GetDisplayName(SimplifiedName);


        /// <summary>
        /// Same as the full constructor with isGenerated false; GeneratedColumnDefinition uses the
        /// full one to pass true.
        /// </summary>
        internal ColumnDefinition(string name, string simplifiedName, Type type, bool isRequired, int columnNumber = -1, int requiredAccessLevelForRead = 0, int requiredAccessLevelForModify = 0)
            : this(name, simplifiedName, type, isRequired, columnNumber, false, requiredAccessLevelForRead, requiredAccessLevelForModify)
        { }

        internal ColumnDefinition(string name, string simplifiedName, Type type, bool isRequired, int columnNumber = -1, bool isGenerated = false, int requiredAccessLevelForRead = 0, int requiredAccessLevelForModify = 0)
        {
            Name = name;
            SimplifiedName = simplifiedName;
            Type = type;
            ColumnNumber = columnNumber;
            IsRequired = isRequired;
            IsGenerated = isGenerated;
            RequiredAccessLevelForRead = requiredAccessLevelForRead;
            RequiredAccessLevelForModify = requiredAccessLevelForModify;
        }

        public bool Equals(ColumnDefinition other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(Name, other.Name);
        }

        /// <summary>
        /// Requires the exact same runtime type, so a ForeignKeyColumnDefinition and a
        /// ColumnDefinition with the same Name are unequal here, while the typed Equals above
        /// compares Name alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ColumnDefinition)obj);
        }

        /// <summary>
        /// Hashes Name only, consistent with both Equals methods.
        /// </summary>
        public override int GetHashCode() => Name != null ? Name.GetHashCode() : 0;

        public virtual bool IsValid()
        {
            // if starts with a _ it is special column and is valid
            if (SimplifiedName.StartsWith("_"))
                return true;

            // Three or more parts are rejected; with two parts, the first part's standard form
            // must equal its plain Dehumanize result, so a '#' there fails because standardizing
            // spells it 'Number', and the second part must already be standard.
            if (SimplifiedName.Contains("_"))
            {
                var splitted = SimplifiedName.Split('_');
                if (splitted.Length > 2)
                    return false;

                var firstWord = ColumnStandardizer.GetStandardColumnNameFrom(splitted[0]);
                var secondWord = ColumnStandardizer.GetStandardColumnNameFrom(splitted[1]);

                var isValid = firstWord == splitted[0].Dehumanize() && secondWord == splitted[1];

                return isValid;
            }

            // A plain name is valid only if standardizing leaves it unchanged, e.g. 'Order#'
            // becomes 'OrderNumber' and is rejected.
            var standardName = ColumnStandardizer.GetStandardColumnNameFrom(SimplifiedName);

            return standardName == SimplifiedName;

        }

        /// <summary>
        /// E.g. 'Customer_FirstName' shows 'First Name'. Names without an underscore, or starting
        /// with one, are humanized whole. Names with three or more parts are also humanized whole,
        /// but without the ' / ' replacement.
        /// </summary>
        private string GetDisplayName(string simplifiedName)
        {
            if (!simplifiedName.Contains("_") || simplifiedName.StartsWith("_"))
            {
                return simplifiedName.Humanize(LetterCasing.Title).Replace(" Or ", " / ");
            }

            var splitted = simplifiedName.Split('_');
            if (splitted.Length > 2)
                return simplifiedName.Humanize(LetterCasing.Title);

            var humanized = splitted[1].Humanize(LetterCasing.Title);
            humanized = humanized.Replace(" Or ", " / ");

            return humanized;
        }
    }
}
