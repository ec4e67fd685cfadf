/*
 * Models an HTTP outcome as a status code, a success flag and an optional date, with a generic
 * subclass carrying a value. Factory methods choose between success and error from the status
 * code. Cast re-types the value while keeping status and date.
 */
using System;
using System.Net;

namespace PelriVel {

	public class HttpResponse {
		public HttpStatusCode Status { get; }
		public bool IsOk { get; }
		public bool IsError => !IsOk;
		
		public DateTimeOffset? Date { get; }

		public HttpResponse(bool isOk, HttpStatusCode status, DateTimeOffset? date) {
			IsOk = isOk;
			Status = status;
			Date = date;
		}

		public static HttpResponse Ok(DateTimeOffset? date = null) => new HttpResponse(true, HttpStatusCode.OK, date);
		
		/// <summary>
		/// On success the status is replaced by HttpStatusCode.OK: for example, a status that
		/// IsSuccessStatusCode accepts, such as 204, still yields a response whose Status is 200.
		/// </summary>
		public static HttpResponse FromStatus(HttpStatusCode status, DateTimeOffset? date = null) {
			if (status.IsSuccessStatusCode()) {
				return Ok(date);
			}
			return Error(status, date);
		}

		public static HttpResponse<T> FromStatus<T>(HttpStatusCode status, T value, DateTimeOffset? date = null) {
			if (status.IsSuccessStatusCode()) {
				return Ok(value, date);
			}
			return Error(status, value, date);
		}

		public static HttpResponse<T> Ok<T>(T value, DateTimeOffset? date = null) => new HttpResponse<T>(true, HttpStatusCode.OK, value, date);
		
		public static HttpResponse Error(HttpStatusCode status, DateTimeOffset? date = null) => new HttpResponse(false, status, date);
		/// <summary>
		/// Error responses may still carry a value; when it is omitted it is default(T), null for
		/// reference types.
		/// </summary>
		public static HttpResponse<T> Error<T>(HttpStatusCode status, T value = default(T), DateTimeOffset? date = null) => new HttpResponse<T>(false, status, value, date);
	}

	/*
	* Response with a value
	*/
	public class HttpResponse<T> : HttpResponse {
		public T Value { get; }

		public HttpResponse(bool isOk, HttpStatusCode status, T value, DateTimeOffset? date) :
			base(isOk, status, date) {
			Value = value;
		}

		/// <summary>
		/// When Value is not a Tout, the as operator yields null, while IsOk, Status and Date are
		/// still copied unchanged.
		/// </summary>
		public HttpResponse<Tout> Cast<Tout>() where Tout : class {
			return new HttpResponse<Tout>(IsOk, Status, Value as Tout, Date);
		}
	}
}
