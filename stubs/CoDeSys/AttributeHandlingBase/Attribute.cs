// Stand-in for CODESYS: a pragma attribute ({attribute 'name' := 'value'}) of a declaration.
namespace _3S.CoDeSys.AttributeHandlingBase
{
    public class Attribute
    {
        public Attribute(string name, string value = null)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }

        public override string ToString() => Value == null ? "{attribute '" + Name + "'}" : "{attribute '" + Name + "' := '" + Value + "'}";
    }
}
