using System;
using UnityEngine;

namespace MelveLor
{
	/// <summary>
	/// A server reply: every reply carries "success", "message" and "error_code", and each result type
	/// reads its own fields after them in its OnParse override.
	/// </summary>
	public class Result : IResult
	{
		public Result()
		{
		}

		public bool Succeeded { get; set; }

		public string Message { get; set; }

		public Error ErrorCode { get; set; }

		/// <summary>
		/// Returns Succeeded. A request that failed on the way gives a Network error with the WWW's error
		/// text. A refused reply holds only the common fields, so the reading of a result's own fields
		/// stops there and the common ones are kept; a reply that cannot be read at all, or claims success
		/// without its fields, becomes an InvalidResponse failure.
		/// </summary>
		public bool TryParse(WWW www)
		{
			if (!string.IsNullOrEmpty(www.error))
			{
				this.Message = www.error;
				this.ErrorCode = Error.Network;
				return this.Succeeded = false;
			}
			try
			{
				this.OnParse(new JSONObject(www.text));
			}
			catch (Exception e)
			{
				if (this.Succeeded || this.Message == null)
				{
					Out.LogError(this.GetType().Name + " parse: " + e.Message);
					this.Succeeded = false;
					this.Message = e.Message;
					this.ErrorCode = Error.InvalidResponse;
				}
			}
			return this.Succeeded;
		}

		protected virtual void OnParse(JSONObject json)
		{
			this.Succeeded = json.GetField("success").b;
			this.Message = json.GetField("message").str;
			this.ErrorCode = Converter.EnumFromDescription<Error>(json.GetField("error_code").str) ?? Error.None;
		}
	}
}
