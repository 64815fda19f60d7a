/*
 * Records a request result; only accepted requests get a completion source to await.
 */
using System.Threading.Tasks;

namespace GARVARO.Ble
{
	public class ApolloOperation 
	{
		public ApolloOperation(ApolloOperationRequestResult requestResult)
		{
			RequestResult = requestResult;

			if (requestResult == ApolloOperationRequestResult.Accepted)
			{
				// Continuations run asynchronously, not inline on the thread that completes it.
				Completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			}
		}

		public ApolloOperationRequestResult RequestResult { get; }

		public TaskCompletionSource<bool> Completed { get; }

		public bool WasAccepted => RequestResult == ApolloOperationRequestResult.Accepted;
	}
}
