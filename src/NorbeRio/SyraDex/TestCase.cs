using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorbeRio.SyraDex
{
	#region TestCase

	/// <summary>
	/// Contains a single test case
	/// </summary>
	public class TestCase
	{
		/// <summary>
		/// The name of the test case
		/// </summary>
		public string Name;

		/// <summary>
		/// List of actions for the test case
		/// </summary>
		public List<TestAction> Actions;

		/// <summary>
		/// Settings for the test case
		/// </summary>
		public SettingsTable Settings;

		/// <summary>
		/// The setup action for the recipe which will be executed only once before any test cases are executed
		/// </summary>
		public TestAction Setup;

		/// <summary>
		/// The tear down action for the recipe which will be executed only once after all test cases are executed
		/// </summary>
		public TestAction TearDown;

		/// <summary>
		/// When the test cases is loaded, the path contains the full path to the file in which the test case was defined.
		/// </summary>
		public string Path;
	}
	#endregion

	#region TestCasesTable class

	/// <summary>
	/// Contains all test cases
	/// </summary>
	public class TestCasesTable : List<TestCase>
	{
	}
	#endregion

	#region ArgumentDefinition class
	/// <summary>
	/// A test case argument definition
	/// </summary>
	/// <remarks>
	/// An argument consists of a name, an optional default value that is used if the callers does not specify a value, and a flag that
	/// indicates whether or not a value is required. It is customary to prefix the names of argument definitions by the string "arg_".
	/// </remarks>
	public class ArgumentDefinition
	{
		#region Public properties
		/// <summary>
		/// Name of the argument
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// The default value to use if a caller does not specify a value
		/// </summary>
		public string DefaultValue
		{
			get;
			private set;
		}

		/// <summary>
		/// Whether or not this value is required. If <c>true</c> the caller MUST provide a value, otherwise a exception is thrown.
		/// </summary>
		public bool Required
		{
			get;
			private set;
		}

		/// <summary>
		/// Wether this argument defines a variable number of arguments. If <c>true</c>, the <see cref="Name"/> property is taken as the foundation
		/// for all the argument names.
		/// </summary>
		public bool Variable
		{
			get;
			private set;
		}
		#endregion Public properties

		#region Private constructor
		private ArgumentDefinition( string name, bool required, string defaultValue, bool variable )
		{
			this.Name = TestCaseVariable.CleanVariableName( name );
			this.DefaultValue = defaultValue;
			this.Required = required;
			this.Variable = variable;
		}
		#endregion Private constructor

		#region Create ArgumentDefinition

		/// <summary>
		/// Define a required argument
		/// </summary>
		/// <param name="name">The argument name. This is the name that is used to access the value within the test recipe.</param>
		/// <returns>A new argument definition instance.</returns>
		public static ArgumentDefinition Create( string name )
		{
			return Create( name, true, null );
		}

		/// <summary>
		/// Define an optional argument
		/// </summary>
		/// <param name="name">The argument name. This is the name that is used to access the value within the test recipe.</param>
		/// <param name="defaultValue">The default value to use if the caller does not explicitly specify a value.</param>
		/// <returns>A new argument definition instance.</returns>
		public static ArgumentDefinition Create( string name, string defaultValue )
		{
			return Create( name, false, defaultValue );
		}

		private static ArgumentDefinition Create( string name, bool required, string defaultValue )
		{
			return new ArgumentDefinition( name, required, defaultValue, false );
		}

		/// <summary>
		/// Define arguments of which the number is variable
		/// </summary>
		/// <param name="name">The foundation for all the argument names.</param>
		/// <returns></returns>
		public static ArgumentDefinition CreateVariableArgument( string name )
		{
			return new ArgumentDefinition( name, false, null, true );
		}
		#endregion Create ArgumentDefinition

		#region Create ArgumentDefinition from string definition

		/// <summary>
		/// Dynamically create an ArgumentDefinition instance
		/// </summary>
		/// <param name="definition">A string definition used to create the instance dynamically:
		/// <para>\- A single name means a required name</para>
		/// <para>\- A name followed by an equals (=) sign means an optional argument. The optional part is the default value used when the callers does not
		/// specify a value.</para>
		/// <para>\- If the the definition starts with an asterisk (*), then the argument defines variable arguments. In this case the name is used as the
		/// name of the collection, and cannot contain a default value.</para>
		/// </param>
		/// <returns></returns>
		public static ArgumentDefinition CreateFromStringDefinition( string definition )
		{
			bool isVariable = definition[0] == '*';

			if ( isVariable )
			{
				return CreateVariableArgument( definition.Substring( 1 ) );
			}

			string defaultValue;

			int eqIndex = definition.IndexOf( '=' );
			if ( eqIndex >= 0 )
			{
				string name = definition.Substring( 0, eqIndex );
				defaultValue = definition.Substring( eqIndex + 1 );
				if ( defaultValue == "EMPTY_VALUE_MARKER" )
				{
					defaultValue = string.Empty;
				}
				return Create( name, defaultValue );
			}

			return Create( definition );
		}
		#endregion Create ArgumentDefinition from string definition

		#region Create ArgumentDefinition from table definition

		/// <summary>
		/// Dynamically create an ArgumentDefinition instance from a table definition
		/// </summary>
		/// <param name="definition">A table definition used to create the instance dynamically:
		/// <para>\- A name in the form ${name} means a required argument</para>
		/// <para>\- A name followed by an equals (=) sign means an optional argument. The optional part is the default value used when the callers does not
		/// specify a value.</para>
		/// <para>\- If the the definition starts with an at sign (@), then the argument defines variable arguments.</para>
		/// </param>
		/// <returns></returns>
		public static ArgumentDefinition CreateFromTableDefinition( string definition )
		{
			if ( definition[0] == '@' )
			{
				return CreateVariableArgument( definition.Substring( 1 ) );
			}

			int eqIndex = definition.IndexOf( '=' );
			string name = eqIndex < 0 ? definition : definition.Substring( 0, eqIndex );

			if ( name.Length < 3 || name[0] != '$' || name[1] != '{' || name[name.Length - 1] != '}' )
			{
				throw new TestException( "Invalid table argument definition." );
			}
			name = name.Substring( 2, name.Length - 3 );

			if ( eqIndex < 0 )
			{
				return Create( name );
			}

			string defaultValue = definition.Substring( eqIndex + 1 );
			if ( defaultValue == "EMPTY_VALUE_MARKER" )
			{
				defaultValue = null;
			}
			return Create( name, defaultValue );
		}
		#endregion Create ArgumentDefinition from table definition
	}
	#endregion ArgumentDefinition class

	#region KeywordsTable class

	/// <summary>
	/// A table of keywords
	/// </summary>
	public class KeywordsTable : List<KeywordDefinition>
	{
		#region FindKeyword
		/// <summary>
		/// Find a keyword definition
		/// </summary>
		/// <param name="name">Name of the keyword</param>
		/// <returns>A keyword definition or <c>null</c> of the keyword could not be found.</returns>
		/// <remarks>The names of keywords are case insensitive.</remarks>
		public KeywordDefinition FindKeyword( string name )
		{
			return ( from k in this where String.Compare( k.Name, name, true ) == 0 select k ).FirstOrDefault();
		}
		#endregion Find keyword
	}
	#endregion KeywordsTable class

	#region TestCaseValue (base class)

	/// <summary>
	/// Base class for a setting value
	/// </summary>
	public abstract class TestCaseValue
	{
		/// <summary>
		/// Whether or not value is a list of values
		/// </summary>
		public abstract bool IsList
		{
			get;
		}
	}
	#endregion TestCaseValue (base class)

	#region TestCaseStringValue class
	/// <summary>
	/// String value
	/// </summary>
	public class TestCaseStringValue : TestCaseValue
	{
		private string value;

		#region IsList
		/// <summary>
		/// Whether or not value is a list of values
		/// </summary>
		public override bool IsList
		{
			get
			{
				return false;
			}
		}
		#endregion IsList

		#region TestCaseStringValue
		/// <summary>
		/// String value
		/// </summary>
		public TestCaseStringValue( string value )
		{
			this.value = value;
		}
		#endregion TestCaseStringValue
	}
	#endregion TestCaseStringValue class

	#region TestCaseListValues
	/// <summary>
	/// List value
	/// </summary>
	public class TestCaseListValues : TestCaseValue
	{
		private List<TestCaseStringValue> values;

		#region IsList
		/// <summary>
		/// Whether or not value is a list of values
		/// </summary>
		public override bool IsList
		{
			get
			{
				return true;
			}
		}
		#endregion IsList

		#region TestCaseListValues
		/// <summary>
		/// List value
		/// </summary>
		public TestCaseListValues( TestCaseStringValue[] values )
		{
			this.values = new List<TestCaseStringValue>( values );
		}

		/// <summary>
		/// List value
		/// </summary>
		public TestCaseListValues( string[] values )
		{
			this.values = new List<TestCaseStringValue>( from v in values select new TestCaseStringValue( v ) );
		}
		#endregion TestCaseListValues
	}
	#endregion TestCaseListValues

	#region TestSetting class

	/// <summary>
	/// A test case setting
	/// </summary>
	public class TestSetting
	{
		#region Name
		/// <summary>
		/// Name of the setting
		/// </summary>
		/// <remarks>The names of settings are case insensitive.</remarks>
		public string Name;
		#endregion Name

		#region Value
		/// <summary>
		/// Value assigned to the setting
		/// </summary>
		public TestCaseValue Value;
		#endregion Value
	}
	#endregion

	#region SettingsTable

	/// <summary>
	/// A table of settings
	/// </summary>
	public class SettingsTable : List<TestSetting>
	{
	}
	#endregion

	#region TestCaseDatabase

	/// <summary>
	/// A test case database
	/// </summary>
	public class TestCaseDatabase
	{
		#region Public fields
		/// <summary>
		/// Settings of the database
		/// </summary>
		public SettingsTable Settings = new SettingsTable();

		/// <summary>
		/// Variables defined in the database
		/// </summary>
		public VariablesTable Variables = new VariablesTable();

		/// <summary>
		/// Defined test cases
		/// </summary>
		public TestCasesTable TestCases = new TestCasesTable();

		/// <summary>
		/// Defined keywords
		/// </summary>
		public KeywordsTable Keywords = new KeywordsTable();
		#endregion Public fields
	}
	#endregion
}
