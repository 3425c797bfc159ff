/*
 * Holds the metadata for one data-list column: the raw name, the simplified name, the CLR type,
 * its position, the generated and required flags, the read and modify access levels, and the
 * source max length. Equality and hashing use only Name, so definitions that differ in type or
 * access levels can still compare equal. DisplayName is recomputed from SimplifiedName on every
 * read. IsValid checks the simplified name against the standard form that ColumnStandardizer
 * returns, treating an underscore-separated name as two parts.
 */
using TELTATRO.CRUD.Core.Compliance;
using Humanizer;

namespace TELTATRO.CRUD.Core.Columns
{
    public class ColumnDefinition: IColumnDefinition, IEquatable<ColumnDefinition>
    {
        public string Name { get; }
        public Type Type { get; }
        public int ColumnNumber { get; }
        public bool IsGenerated { get; }
        public bool IsRequired { get; }
        public int RequiredAccessLevelForRead { get; }
        public int RequiredAccessLevelForModify { get; }
        public string SimplifiedName { get; }

        /// <summary>
        /// This is not cached, so each read runs Humanizer again on the current SimplifiedName.
        /// </summary>
        public string DisplayName { get => GetDisplayName(SimplifiedName); }
        
        public long MaxLengthAtDataSource { get; }

        /// <summary>
        /// Forwards to the full constructor with isGenerated set to false.
        /// GeneratedColumnDefinition uses the other overload to set it to true.
        /// </summary>
        internal ColumnDefinition(string name, 
               string simplifiedName, 
               Type type, 
               bool isRequired,
               int columnNumber = -1, 
               int requiredAccessLevelForRead = 0,
               int requiredAccessLevelForModify = 0,
               long maxLengthAtDataSource = 0)
            : this(name, simplifiedName, type, isRequired, columnNumber, false, requiredAccessLevelForRead, requiredAccessLevelForModify, maxLengthAtDataSource)
        {
        }

        internal ColumnDefinition(string name, 
                      string simplifiedName, 
                      Type type, 
                      bool isRequired,
                      int columnNumber = -1, 
                      bool isGenerated = false, 
                      int requiredAccessLevelForRead = 0,
                      int requiredAccessLevelForModify = 0,
                      long maxLengthAtDataSource = 0)
        {
            Name = name;
            SimplifiedName = simplifiedName;
            Type = type;
            ColumnNumber = columnNumber;
            IsRequired = isRequired;
            IsGenerated = isGenerated;
            RequiredAccessLevelForRead = requiredAccessLevelForRead;
            RequiredAccessLevelForModify = requiredAccessLevelForModify;
            MaxLengthAtDataSource = maxLengthAtDataSource;
        }

        /// <summary>
        /// Compares only Name, with ordinal case-sensitive string.Equals. SimplifiedName, Type,
        /// access levels and runtime type are all ignored.
        /// </summary>
        public bool Equals(ColumnDefinition? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(Name, other.Name);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {   
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Unlike the typed overload, this one also requires identical runtime types. A
            // ColumnDefinition and a GeneratedColumnDefinition with the same Name are unequal here
            // but equal through Equals(ColumnDefinition).
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ColumnDefinition) obj);
        }

        public override int GetHashCode()
        {
            // Derived from Name alone, so it stays consistent with both Equals overloads.
            return (Name != null ? Name.GetHashCode() : 0);
        }

        /// <summary>
        /// Checks if the column name conforms to the standard naming conventions
        /// </summary>
        public virtual bool IsValid()
        {
            // Names with a leading underscore, such as "_id", are accepted without consulting the
            // standardizer.
            if (SimplifiedName.StartsWith("_")) return true;

            if (SimplifiedName.Contains("_"))
            {
                // For "Customer_Name" the parts are "Customer" and "Name". A name with three or
                // more parts fails at once. The first part must match its dehumanized form, while
                // the second must match exactly.
                var nameParts = SimplifiedName.Split('_');
                if (nameParts.Length > 2) return false;
                var first = ColumnStandardizer.GetStandardColumnNameFrom(nameParts[0]);
                var second = ColumnStandardizer.GetStandardColumnNameFrom(nameParts[1]);
                return ((first == nameParts[0].Dehumanize()) && (second == nameParts[1]));
            }

            var standardColumnName = ColumnStandardizer.GetStandardColumnNameFrom(SimplifiedName);
            return standardColumnName == SimplifiedName;
        }
        
        private string GetDisplayName(string simplifiedName)
        {
            // Plain names are humanized whole: "FirstNameOrAlias" becomes "First Name Or Alias"
            // and then "First Name / Alias".
            if (!simplifiedName.Contains("_") || simplifiedName.StartsWith("_"))
            {
                return simplifiedName.Humanize(LetterCasing.Title).Replace(" Or ", " / ");
            }

            // For a two-part name only the second part is shown: "Customer_Name" gives "Name".
            // Names with three or more parts are humanized whole, without the " / " replacement.
            var separatedName = simplifiedName.Split('_');
            if (separatedName.Length > 2) return simplifiedName.Humanize(LetterCasing.Title);

            var last = separatedName[1].Humanize(LetterCasing.Title);
            last = last.Replace(" Or ", " / ");
            return last;
        }
    }  
}
