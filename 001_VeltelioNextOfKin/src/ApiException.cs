/*
 * Carries the API's HTTP status and message as an Error, and converts any exception into such an
 * Error where one can be derived. ToError unwraps one level of AggregateException. It then maps
 * ApiException to its stored Error, time-outs and cancellations to 408, and HTTP request failures
 * that carry a status code to that code. Anything else yields null.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
	public class ApiException : Exception
	{
		public ApiException(int status, string message = null) : base($"Status {status}: {message}")
		{
			// The Error links back to this exception, so code handed only the Error can still
			// reach it.
			Error = new Error { Status = status, Message = message, Exception = this };
		}

		public Error Error { get; private set; }
	}

	public static class ExceptionExtensions
	{
		/// <summary>
		/// The server's error for an ApiException, status 408 for a time-out, otherwise null.
		/// </summary>
		public static Error ToError(this Exception exception)
		{
			if (exception is AggregateException aggregate && aggregate.InnerException != null)
				exception = aggregate.InnerException;

			if (exception is ApiException apiException)
				return apiException.Error;

			if (exception is TimeoutException || exception is TaskCanceledException)
				return new Error { Status = 408, Message = exception.Message, Exception = exception };

			if (exception is HttpRequestException httpException && httpException.StatusCode != null)
				return new Error { Status = (int)httpException.StatusCode, Message = exception.Message, Exception = exception };

			return null;
		}
	}
}
