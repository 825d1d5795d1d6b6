/*
 * Holds an ordered list of post-update actions and runs them one after another against an update
 * result. The first action that returns an exit code decides the final code.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;

namespace CydaZo.FirmwareUpdate.PostUpdateActions;

public class PostUpdateActionCollection : IEnumerable<IPostUpdateAction>
{
    private readonly IReadOnlyList<IPostUpdateAction> postUpdateActions;

    public PostUpdateActionCollection(IEnumerable<IPostUpdateAction> postUpdateActions)
        : this(postUpdateActions.ToArray())
    {
    }

    public PostUpdateActionCollection(IReadOnlyList<IPostUpdateAction> postUpdateActions)
    {
        this.postUpdateActions = postUpdateActions;
    }

    internal async Task<ExitCode> Run(FirmwareUpdateResult result)
    {
        foreach (var action in postUpdateActions)
        {
            // Actions run in list order, and the loop stops as soon as one returns a value, so an
            // action's position sets its priority.
            if ((await action.Run(result)).TryGet(out ExitCode postUpdateExitCode))
            {
                return postUpdateExitCode;
            }
        }

        // Reached only when the list is empty or every action returned None.
        return ExitCode.Success;
    }

    public IEnumerator<IPostUpdateAction> GetEnumerator()
    {
        return postUpdateActions.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
