/*
 * Checks how ColumnDefinitionFactory turns a column name, a CLR type, a required flag and a length
 * into a column definition. Markers in the name choose the definition subclass and the access
 * levels, and standard column names override what their markers ask for.
 * ColumnSpecificationFactory can rebuild an equal definition from a specification. Each test calls
 * the factories directly and shares no state with the others.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Compliance;
using Xunit;

namespace TELTATRO.CRUD.Tests.Foundation;

public class ColumnDefinitionTests
{
    [Fact]
    public void Markers_in_names_give_access_levels_foreign_keys_defined_lists_and_text_areas()
    {
        // The `<3,5>` marker sets the read level to 3 and the modify level to 5, and it is
        // stripped from SimplifiedName.
        var salary = ColumnDefinitionFactory.GetColumnDefinition("Salary<3,5>", typeof(decimal), false, null);
        Assert.Equal(("Salary", 3, 5), (salary.SimplifiedName, salary.RequiredAccessLevelForRead, salary.RequiredAccessLevelForModify));

        // A bracketed list name marks a foreign key, and the text inside the brackets becomes
        // ReferencedDataListName.
        var owner = Assert.IsType<ForeignKeyColumnDefinition>(ColumnDefinitionFactory.GetColumnDefinition("Owner[Users]", typeof(string), true, 64));
        Assert.Equal(("Owner", "Users"), (owner.SimplifiedName, owner.ReferencedDataListName));

        // `[DL(...)]` makes a defined-list column, and the test expects its Type to be string
        // although int was passed. Parentheses that belong to the name itself stay in
        // SimplifiedName.
        var currency = Assert.IsType<DefinedListColumnDefinition>(ColumnDefinitionFactory.GetColumnDefinition("Currency (ISO)[DL(Currency Code)]", typeof(int), false, 10));
        Assert.Equal(("Currency (ISO)", "Currency Code", typeof(string)), (currency.SimplifiedName, currency.DefinedListType, currency.Type));

        // The text-area cut-off sits at a length of 4096: 4097 and -1 give a text area, while 4096
        // does not.
        Assert.IsType<TextAreaColumnDefinition>(ColumnDefinitionFactory.GetColumnDefinition("Notes", typeof(string), false, 4097));
        Assert.IsType<TextAreaColumnDefinition>(ColumnDefinitionFactory.GetColumnDefinition("Body", typeof(string), false, -1));
        Assert.IsNotType<TextAreaColumnDefinition>(ColumnDefinitionFactory.GetColumnDefinition("Title", typeof(string), false, 4096));
    }

    [Fact]
    public void Standard_columns_are_generated_and_read_only()
    {
        // The _id column ignores its `<4,4>` marker. The test expects read level 0, modify level
        // 10 and the column reported as generated.
        var id = ColumnDefinitionFactory.GetColumnDefinition("_id<4,4>", typeof(Guid), true, null);
        Assert.True(id.IsGenerated);
        Assert.Equal((0, 10), (id.RequiredAccessLevelForRead, id.RequiredAccessLevelForModify));

        // Here FriendlyID is turned into a string column readable at level 0 despite int and
        // `<3,3>`. UpdatedBy gets modify level 0 despite `<1,7>`.
        var friendlyId = ColumnDefinitionFactory.GetColumnDefinition("FriendlyID<3,3>", typeof(int), false, 100);
        Assert.Equal((typeof(string), 0), (friendlyId.Type, friendlyId.RequiredAccessLevelForRead));
        Assert.Equal(0, ColumnDefinitionFactory.GetColumnDefinition("UpdatedBy<1,7>", typeof(string), false, 50).RequiredAccessLevelForModify);
    }

    [Fact]
    public void A_specification_round_trip_keeps_the_kind_of_column_and_its_generated_flag()
    {
        // The three names cover a foreign key with levels, a defined list and a plain column.
        foreach (var name in new[] { "Owner[Users]<2,3>", "Status[DL(Status)]", "Total" })
        {
            // The trailing 4 is compared as ColumnNumber after the round trip.
            var original = ColumnDefinitionFactory.GetColumnDefinition(name, typeof(string), true, 20, 4);
            var copy = ColumnDefinitionFactory.GetColumnDefinition(ColumnSpecificationFactory.GetColumnSpecification(original));
            Assert.Equal(original.GetType(), copy.GetType());
            Assert.Equal((original.SimplifiedName, original.RequiredAccessLevelForRead, original.RequiredAccessLevelForModify, original.ColumnNumber),
                (copy.SimplifiedName, copy.RequiredAccessLevelForRead, copy.RequiredAccessLevelForModify, copy.ColumnNumber));
        }

        // The last flag passed to GetColumnSpecification marks the column generated, and the
        // definition read back also gets modify level 10.
        var generated = ColumnDefinitionFactory.GetColumnDefinition(ColumnSpecificationFactory.GetColumnSpecification("RowVersion", typeof(long), false, true));
        Assert.True(generated.IsGenerated);
        Assert.Equal(10, generated.RequiredAccessLevelForModify);
    }

    [Fact]
    public void A_bracket_naming_no_list_is_refused()
    {
        // Blank text inside the brackets must throw exactly Exception, because Assert.Throws does
        // not accept a derived exception type.
        Assert.Throws<Exception>(() => ColumnDefinitionFactory.GetColumnDefinition("X[ ]", typeof(string), false, 10));
    }

    [Fact]
    public void Names_are_standardized_validated_and_displayed()
    {
        // '#' becomes 'Number', and the words are capitalised and joined with no space.
        Assert.Equal("OrderNumber", ColumnStandardizer.GetStandardColumnNameFrom("order #"));
        Assert.True(ColumnDefinitionFactory.GetColumnDefinition("OrderNumber", typeof(string), false, 10).IsValid());
        // A space or more than one underscore makes a name invalid.
        Assert.False(ColumnDefinitionFactory.GetColumnDefinition("order number", typeof(string), false, 10).IsValid());
        Assert.False(ColumnDefinitionFactory.GetColumnDefinition("A_B_C", typeof(string), false, 10).IsValid());
        // DisplayName drops the part before the underscore and splits on capitals, and the next
        // line shows that 'Or' is displayed as ' / '.
        Assert.Equal("First Name", ColumnDefinitionFactory.GetColumnDefinition("Customer_FirstName", typeof(string), false, 10).DisplayName);
        Assert.Equal("Phone / Email", ColumnDefinitionFactory.GetColumnDefinition("Customer_PhoneOrEmail", typeof(string), false, 10).DisplayName);
    }
}
