/*
 * Holds a named deployment's set of IConfigurable objects and converts them to and from two string
 * lists that Unity serializes, JSON text and assembly-qualified type names, paired by index.
 * SaveConfigurations fills those lists from the live instances, and LoadConfigurations rebuilds
 * the live instances from them. A failing entry is logged and skipped, and the lists are replaced
 * only after every entry has been processed.
 */
using System;
using System.Collections.Generic;
using MideRel.Configuration.Interfaces;
using MideRel.Utils;
using UnityEngine;

namespace MideRel.Configuration.Data {
	[Serializable]
	public class DeploymentConfiguration {
		public string DeploymentName {
			get {
				return _deploymentName;
			}
		}
		public List<IConfigurable> ConfigurationInstances {
			get {
				return _configurationInstances;
			}
		}

		[SerializeField]
		private string                       _deploymentName;
		[SerializeField]
		protected List<string>               SerializedConfigurations     = new List<string>();
		[SerializeField]
		protected List<string>               SerializedConfigurationTypes = new List<string>();
		/// <summary>
		/// Not marked SerializeField, so Unity does not persist it; it is filled by
		/// LoadConfigurations or by callers adding through ConfigurationInstances.
		/// </summary>
		private List<IConfigurable>          _configurationInstances      = new List<IConfigurable>();

		public void ChangeDeploymentName( string name ) {
			// A null or empty name is ignored and the previous name is kept.
			if( string.IsNullOrEmpty( name ) )
				return;
			_deploymentName = name;
		}

		public IConfigurable GetConfigurableInstance( Type configurableType ) {
			// Matches on exact runtime type, so an instance of a subclass is not found by its base
			// type; returns the first match or null.
			return _configurationInstances.Find( configurable => configurable.GetType() == configurableType );
		}

		public bool ContainsConfiguration( Type configurableType ) {
			return GetConfigurableInstance( configurableType ) != null;
		}

		public void SaveConfigurations() {
			var serializedConfigurations     = new List<string>();
			var serializedConfigurationTypes = new List<string>();

			foreach( var configurationInstance in _configurationInstances ) {
				try {
					if( configurationInstance == null ) {
						continue;
					}

					var serialized = JsonUtil.Serialize( configurationInstance );
					if( !string.IsNullOrEmpty( serialized ) ) {
						serializedConfigurations.Add( serialized );
						// The type name is added only alongside its JSON, which keeps both lists
						// the same length and aligned by index for LoadConfigurations.
						serializedConfigurationTypes.Add( configurationInstance.GetType().AssemblyQualifiedName );
					}
				}
				catch( Exception e ) {
					Debug.LogException( e );
				}
			}

			// Both lists are replaced only after the loop, so an exception in one entry never
			// leaves them half cleared.
			SerializedConfigurations.Clear();
			SerializedConfigurations.AddRange( serializedConfigurations );

			SerializedConfigurationTypes.Clear();
            SerializedConfigurationTypes.AddRange( serializedConfigurationTypes );
		}

		public void LoadConfigurations() {
			var deserializedConfigurations = new List<IConfigurable>();

            for( int i = 0; i < SerializedConfigurations.Count; ++i) {
				// Reads the type list with the same index, relying on SaveConfigurations having
				// kept the two lists aligned.
				var serializedConfigurationType = SerializedConfigurationTypes[i];
				try {
					// Type.GetType returns null when the stored name cannot be resolved, and that
					// entry is dropped.
					var configurationType = Type.GetType( serializedConfigurationType );
					if( configurationType == null ) {
						continue;
					}

					var serializedConfiguration = SerializedConfigurations[i];

					var deserialized = JsonUtil.Deserialize( serializedConfiguration, configurationType );
					if( deserialized == null ) {
						continue;
					}

					// An entry that deserializes to an object not implementing IConfigurable is
					// dropped.
					var configurable = deserialized as IConfigurable;
					if( configurable == null ) {
						continue;
					}

                    deserializedConfigurations.Add( configurable );
				}
				catch( Exception e ) {
					Debug.LogException( e );
				}
			}

			// All current instances are replaced, so unsaved changes to the live objects are lost.
			_configurationInstances.Clear();
			_configurationInstances.AddRange( deserializedConfigurations );
		}
	}
}
