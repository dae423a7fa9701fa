// Replacement for the maker's CSharpWrapperZalleviaTeachLanguage: the tree of FTL types, functions and global variables read from API sources.
using System.Collections.Generic;
using CSharpWrapperZalleviaTeachLanguage.Checking;

namespace CSharpWrapperZalleviaTeachLanguage
{
    public class FtlTree
    {
        public List<FtlType> types = new List<FtlType>();
        public List<FtlFunction> functions = new List<FtlFunction>();
        public List<FtlGlobalVar> globalVars = new List<FtlGlobalVar>();
    }

    public class FtlType
    {
        public string name;
        internal api source;
    }

    /// <summary>A type given by its name (BOOL, REAL, CARTPOS, ...).</summary>
    public class FtlBaseType : FtlType
    {
    }

    public class FtlArray : FtlType
    {
        public int lowerBound;
        public int upperBound;
        public FtlType type;
    }

    public class FtlEnum : FtlType
    {
        public List<FtlEnumValue> enumvalues = new List<FtlEnumValue>();
    }

    public class FtlEnumValue
    {
        public string name;
        public int value;
    }

    public class FtlGlobalVar
    {
        public string name;
        public FtlType type;
    }

    /// <summary>A variable declared in the sources validated, as handed back by validateProjectWithPrograms.</summary>
    public class FtlVar
    {
        public string name;
        public FtlType type;
        public string filename;
    }

    public class FtlFunction
    {
        public FtlSignature signature = new FtlSignature();
        internal bool isDo;
        internal api source;
    }

    public class FtlSignature
    {
        public string name;
        internal FtlType returnType;
        internal List<FtlParam> parameters = new List<FtlParam>();
    }
}

namespace CSharpWrapperZalleviaTeachLanguage.Checking
{
    /// <summary>A reference to a class (MAPTO T).</summary>
    internal class FtlMapTo : FtlType
    {
        public FtlType target;
    }

    internal class FtlParam
    {
        public string name;
        public FtlType type;
        public string section;
    }

    internal class FtlClass : FtlType
    {
        public string baseName;
        public List<FtlParam> members = new List<FtlParam>();
        public List<FtlFunction> methods = new List<FtlFunction>();
    }
}
