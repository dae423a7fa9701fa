// Stand-in for CODESYS: a SoftMotion axis (drive) under a device, whose language model declares its axis variable.
using System;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.HostObjects;

namespace _3S.CoDeSys.SoftMotion
{
    /// <summary>An axis named like SM_Drive_Virtual: its GVL declares a variable of that name.</summary>
    [TypeGuid("{55065842-06A0-4844-8DEC-CFF65D19ABC0}")]
    public class AxisObject : HostObject, IStructuredLanguageModelProvider
    {
        private readonly Guid _gvlGuid = Guid.NewGuid();

        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IDeviceObject;
        public override bool CheckName(string stName) => IsIdentifier(stName);
        public string GetLanguageModel() => string.Empty;

        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder)
        {
            var builder = (ILanguageModelBuilder8)lmBuilder;
            var gvl = builder.CreateGlobVarlist("SoftMotion_" + MetaObject.Name, _gvlGuid);
            gvl.Interface = builder.ParseInterfaceSnippet("VAR_GLOBAL\n" + MetaObject.Name + " : SM3_Basic.AXIS_REF_SM3;\nEND_VAR\n", false);
            var lm = builder.CreateLanguageModelOfXml(null);
            lm.AddGlobalVariableList(gvl);
            return lm;
        }
    }

    [TypeGuid("{2470BDD3-99E9-4896-A024-983080075180}")]
    public class AxisObjectFactory : HostObjectFactory<AxisObject>
    {
        public AxisObjectFactory() : base("SoftMotion axis", "A SoftMotion drive (axis) of the device") { }

        /// <summary>A new axis puts its language model at once (a late language model).</summary>
        public override void ObjectCreated(int projectHandle, Guid guidObject) =>
            ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ILanguageModelManager>()
                .PutLanguageModel((ILanguageModelProvider)HostObject.ObjectManager.GetObjectToRead(projectHandle, guidObject).Object, false);
    }
}
