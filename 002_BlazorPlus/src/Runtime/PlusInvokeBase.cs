/*
 * JSON contracts for batched remote calls. A request carries an index and an array of method
 * calls. A response carries an index and per-call results holding status, message and value.
 * PlusInvokeSync pairs an action name and arguments with an internal key.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using System.Text.Json;


namespace BlazorPlus.Runtime
{
	[Serializable]
	public class PlusInvokeSync
	{
		[JsonPropertyName( "Action" )]
		public string Action
		{
			get;
			set;
		}
		/// <summary>
		/// Key is an internal field, so System.Text.Json does not write it by default.
		/// </summary>
		[NonSerialized]
		internal long Key;
		[JsonPropertyName( "Arguments" )]
		public object[] Arguments
		{
			get;
			set;
		}
	}

	/// <summary>
	/// 原始请求表
	/// </summary>
	[Serializable]
	public class PlusInvokeParam
	{
		[JsonPropertyName( "Method" )]
		public string Method { get; set; }
		/// <summary>
		/// 除了Method、Index之外的参数部分
		/// </summary>
		[JsonPropertyName( "Arguments" )]
		public object[] Arguments { get; set; }

		/// <summary>
		/// System.Text.Json deserializes object-typed array items as JsonElement. This converts
		/// each such item in place through JsonValueHelper.ToObject and leaves other items and a
		/// null array untouched.
		/// </summary>
		public void FixJsonIssue()
		{
			if ( this.Arguments != null )
			{
				for ( int i = 0 ; i < Arguments.Length ; i++ )
				{
					var arg = Arguments[i];
					if ( arg is JsonElement )
					{
						Arguments[i] = JsonValueHelper.ToObject( (JsonElement)arg );
					}
				}
			}
		}
	}

	[Serializable]
	public class PlusInvokeRequest
	{
		[JsonPropertyName( "RequestIndex" )]
		public int RequestIndex { get; set; }
		[JsonPropertyName( "ParamArray" )]
		public PlusInvokeParam[] ParamArray { get; set; }
	}
	[Serializable]
	public class PlusInvokeResult
	{
		/// <summary>
		/// Status and Message default to empty strings, so they serialize as "" rather than null
		/// when unset.
		/// </summary>
		[JsonPropertyName( "Status" )]
		public string Status { get; set; } = "";
		[JsonPropertyName( "Message" )]
		public string Message { get; set; } = "";
		[JsonPropertyName( "Value" )]
		public object Value { get; set; }
	}
	[Serializable]
	public class PlusInvokeResponse
	{
		[JsonPropertyName( "ResponseIndex" )]
		public int ResponseIndex { get; set; }
		[JsonPropertyName( "ResultArray" )]
		public PlusInvokeResult[] ResultArray { get; set; }
	}
}
