using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using System;
using System.Collections.Generic;

namespace Zallevia.Robotics.Robot.RobotObjectConfig
{
    /// <summary>
    /// Defines the mapping of axes to the dimensions of a kinematic
    /// </summary>
    [TypeGuid("{E5D7DC0D-798C-4BCC-B863-D36E487857A5}")]
    [StorageVersion("1.2.0.0")]
    public class RobotKinematikParameterValue : GenericObject2, IParameterValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RobotKinematikParameterValue"/> class.
        /// </summary>
        public RobotKinematikParameterValue() : this("", 0, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotKinematikParameterValue"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public RobotKinematikParameterValue(string name, uint id, string value)
        {
            // No argument checks here; CreateParameterValue is where empty names and null values
            // are rejected.
            _name = name;
            _id = id;
            _value = value;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return _name; } }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public uint Id { get { return _id; } }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get { return _value; } set { _value = value; } }

        [DefaultSerialization("Name")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private readonly string _name;

        /// <summary>
        /// A null storage default is given for this uint field.
        /// </summary>
        [DefaultSerialization("Id")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private readonly uint _id;

        [DefaultSerialization("Value")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _value;

    }

    /// <summary>
    /// Defines the mapping of axes to the dimensions of a kinematic
    /// </summary>
    [TypeGuid("{8EE57877-1150-498C-B5C7-6D137A772D1C}")]
    [StorageVersion("1.2.0.0")]
    public class RobotKinematicsConfig : GenericObject2, IKinematicsConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RobotKinematicsConfig"/> class.
        /// </summary>
        public RobotKinematicsConfig()
        {
            _fbName = "";
            // Lists are created here so the getters never return null; the parameterised
            // constructor chains to this one.
            _parameterValues = new List<IParameterValue>();
            _axisMapping = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotKinematicsConfig"/> class.
        /// </summary>
        /// <param name="fbName">Function Block Name.</param>
        public RobotKinematicsConfig(string fbName)
            : this()
        {
            if (fbName == null)
            {
                throw new ArgumentNullException("fbName");
            }

            // Only empty is left to catch at this point because null was already rejected above.
            if (string.IsNullOrEmpty(fbName))
            {
                throw new ArgumentException("fbName");
            }

            _fbName = fbName;
        }

        /// <summary>
        /// Gets the name of the function block.
        /// </summary>
        /// <value>The name of the FB.</value>
        public string FBName
        {
            get { return _fbName; }
        }

        /// <summary>
        /// Gets the parameter values.
        /// </summary>
        /// <value>The parameter values.</value>
        public IList<IParameterValue> ParameterValues
        {
            // Returns the stored list itself, so callers change the stored configuration directly.
            get { return _parameterValues; }
        }

        /// <summary>
        /// Gets the axis mapping.
        /// </summary>
        /// <value>The axis mapping.</value>
        public IList<string> AxisMapping
        {
            get { return _axisMapping; }
        }

        /// <summary>
        /// Creates the parameter value.
        /// </summary>
        /// <param name="stName">Name of the st.</param>
        /// <param name="id">The id.</param>
        /// <param name="stValue">The st value.</param>
        /// <returns>IParameterValue</returns>
        public IParameterValue CreateParameterValue(string stName, uint id, string stValue)
        {
            // The name must be non-empty, while an empty value is allowed; only a null value is
            // rejected.
            if (string.IsNullOrEmpty(stName) || (stValue == null))
            {
                throw new ArgumentException();
            }

            // The new value is not added to ParameterValues; the caller has to add it.
            return new RobotKinematikParameterValue(stName, id, stValue);
        }

        [DefaultSerialization("FBName")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue("")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private readonly string _fbName;

        [DefaultSerialization("ParameterValues")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private readonly List<IParameterValue> _parameterValues;

        [DefaultSerialization("AxisMapping")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private readonly List<string> _axisMapping;
    }
}
