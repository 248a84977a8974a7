using System.Collections.Generic;

namespace NorbeRio.SyraDex
{
	public class TestFunctionReturnValues
	{
		#region Private members

		/// <summary>
		/// Returned values
		/// </summary>
		private List<string> returnValues;

		/// <summary>
		/// Suspend Action Processing
		/// </summary>
		/// <remarks>The execution of all actions in a test case are continued after the <see cref="TA_TestCase_Process_All_Actions()"/>
		/// keyword is executed. If you want to suspend this continuation, return <c>true</c> from this function.</remarks>
		private bool suspendActionProcessing;

		/// <summary>
		/// ContinuationValue
		/// </summary>
		private object continuationValue;
		#endregion Private members

		#region Public properties

		/// <summary>
		/// Suspend Action Processing
		/// </summary>
		/// <remarks>The execution of all actions in a test case are continued after the <see cref="TA_TestCase_Process_All_Actions()"/>
		/// keyword is executed. If you want to suspend this continuation, return <c>true</c> from this function.</remarks>
		public bool SuspendActionProcessing
		{
			get
			{
				return suspendActionProcessing;
			}
			private set
			{
				suspendActionProcessing = value;
			}
		}

		/// <summary>
		/// ContinuationValue
		/// </summary>
		/// <remarks>An additional parameter can be passed when suspending the execution of all actions in a test case. This can
		/// be used to be able to continue after a checkpoint timeout exception was fixed by a developer.</remarks>
		public object ContinuationValue
		{
			get
			{
				return continuationValue;
			}
			private set
			{
				continuationValue = value;
			}
		}
		#endregion Public properties

		#region Constructors
		private TestFunctionReturnValues()
		{
			//Default behavior is to continue with the execution
			this.SuspendActionProcessing = false;
		}
		#endregion Constructors

		#region Create TestFunctionReturnValues
		/// <summary>
		/// Suspends the execution of all actions in a test case
		/// </summary>
		public static TestFunctionReturnValues SignalSuspendActionProcessing()
		{
			return TestFunctionReturnValues.SignalSuspendActionProcessing( null );
		}

		/// <summary>
		/// Suspends the execution of all actions in a test case
		/// </summary>
		/// <remarks>An additional parameter can be passed when suspending the execution of all actions in a test case. This can
		/// be used to be able to continue after a checkpoint timeout exception was fixed by a developer.</remarks>
		public static TestFunctionReturnValues SignalSuspendActionProcessing( object continuationValue )
		{
			TestFunctionReturnValues returnValues = CreateEmpty();

			returnValues.SuspendActionProcessing = true;
			returnValues.ContinuationValue = continuationValue;

			return returnValues;
		}

		/// <summary>
		/// Create a Return Value instance
		/// </summary>
		/// <remarks>Create a TestFunctionReturnValue instance. "null" and empty strings can be used as values in the "values" argument.</remarks>
		public static TestFunctionReturnValues Create( params string[] values )
		{
			if ( values == null )
			{
				values = new string[] { null };
			}
			if ( values.Length == 0 )
			{
				return CreateEmpty();
			}

			TestFunctionReturnValues returnValues = new TestFunctionReturnValues();
			returnValues.returnValues = new List<string>( values );

			return returnValues;
		}

		/// <summary>
		/// Create a Return Value instance without any values
		/// </summary>
		/// <remarks>Create an empty TestFunctionReturnValue instance.</remarks>
		public static TestFunctionReturnValues CreateEmpty()
		{
			return new TestFunctionReturnValues();
		}

		/// <summary>
		/// Indicates whether the TestFunctionReturnValues instance is empty.
		/// </summary>
		/// <remarks>The instance is empty if the instance is null or if the <see cref="Count"/> property is zero.</remarks>
		public static bool IsNullOrEmpty( TestFunctionReturnValues returnValues )
		{
			return returnValues == null || returnValues.Count == 0;
		}
		#endregion Create TestFunctionReturnValues

		#region Add
		/// <summary>
		/// Append a value
		/// </summary>
		public void Add( string value )
		{
			if ( this.returnValues == null )
			{
				this.returnValues = new List<string>( 1 );
			}
			this.returnValues.Add( value );
		}
		#endregion Add

		#region Public fields

		/// <summary>
		/// Returned values
		/// </summary>
		public int Count
		{
			get
			{
				return returnValues == null ? 0 : returnValues.Count;
			}
		}

		/// <summary>
		/// Return value
		/// </summary>
		public string this[int i]
		{
			get
			{
				return returnValues[i];
			}
			set
			{
				returnValues[i] = value;
			}
		}
		#endregion Public fields
	}
}
