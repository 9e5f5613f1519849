/*
 * Extension methods that decide whether a command is allowed for a patch campaign template, a
 * campaign or a campaign step, each as a fixed table from the current state to the accepted
 * actions. They also derive a step's current run state from its stored state, task and start date.
 * Only template archiving consults the database, by counting the template's campaigns in the
 * DEPLOYING state.
 */
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess;
using CyviVia.ManagementSuite.Database;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    public static class PatchCampaignTemplateExtensions
    {
        /// <summary>
        /// Returns true only for the actions listed under the template's current state; any other
        /// state or unlisted action gets false. Archiving a DEPLOYED template also needs
        /// HasActiveInstance to be false. For example, a deployed template with one DEPLOYING
        /// campaign cannot be archived but can still be edited.
        /// </summary>
        public static bool VerifyState(this PatchCampaignTemplate patchCampaignTemplate, CommandAction input)
        {
            switch (patchCampaignTemplate.State)
            {
                case PatchCampaignTemplate.TemplateState.DRAFT:
                    if (input == CommandAction.Compile || input == CommandAction.Cancel
                        || input == CommandAction.Create || input == CommandAction.Edit
                        || input == CommandAction.Delete || input == CommandAction.PausePatchCampaignTemplate)
                    {
                        return true;

                    }
                    break;
                case PatchCampaignTemplate.TemplateState.DEPLOYED:
                    if (input == CommandAction.Activate 
                        || input == CommandAction.Discard 
                        || input == CommandAction.Create || input == CommandAction.Edit
                        || input == CommandAction.Delete || input == CommandAction.PausePatchCampaignTemplate
                        || (input == CommandAction.Archive && !patchCampaignTemplate.HasActiveInstance()))
                    {
                        return true;

                    }
                    break;
                case TemplateState.Paused:
                    if (input == CommandAction.ResumePatchCampaignTemplate || input == CommandAction.Edit || input == CommandAction.Delete)
                    {
                        return true;

                    }
                    break;
                case PatchCampaignTemplate.TemplateState.INVALID:
                    if (input == CommandAction.Archive)
                    {
                        return true;

                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Counts PatchCampaign rows whose template id is this template's ID and whose State is
        /// DEPLOYING, so campaigns in other states do not count as active. nameof builds the column
        /// names from the property names.
        /// </summary>
        public static bool HasActiveInstance(this PatchCampaignTemplate patchCampaignTemplate)
        {
            string sqlSearch = $"{nameof(PatchCampaign.Instance.PatchCampaign.PatchCampaignTemplate_Idn)} = @1 AND {nameof(PatchCampaign.Instance.PatchCampaign.State)} = @2";

            return DatabaseExtensions.Count<PatchCampaign.Instance.PatchCampaign>(DBCache.db, sqlSearch, patchCampaignTemplate.ID, (int)PatchCampaignState.DEPLOYING) > 0;
        }

    }
}

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    using System;
    using System.Linq;
    using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;

    public static class PatchCampaignExtensions
    {
        /// <summary>
        /// Campaign states after which no action is accepted, not even Edit or Delete.
        /// </summary>
        private static readonly RunState[] Finished = { RunState.Completed, RunState.Disabled };
        /// <summary>
        /// Step states in which work is under way; a campaign with such a step cannot be started or
        /// finalized.
        /// </summary>
        private static readonly RunState[] Running = { RunState.InProgress, RunState.Quarantine, RunState.Resuming };

        /// <summary>Whether the campaign, in its state and with its steps as they are, accepts the action.</summary>
        public static bool VerifyState(this IPatchCampaign patchCampaign, CommandAction input)
        {
            if (Finished.Contains(patchCampaign.State))
                return false;
            // Null Steps counts as no steps, so Start and Finalize are accepted while Cancel and
            // Stop are refused.
            var steps = patchCampaign.Steps ?? Enumerable.Empty<IPatchCampaignStep>();
            switch (input)
            {
                case CommandAction.Start:
                    return !steps.Any(s => Running.Contains(s.State));
                case CommandAction.Cancel:
                case CommandAction.Stop:
                    // Cancel and Stop need at least one step still waiting as Scheduled.
                    return steps.Any(s => s.State == RunState.Scheduled);
                case CommandAction.Finalize:
                    return !steps.Any(s => Running.Contains(s.State));
                case CommandAction.Edit:
                case CommandAction.Delete:
                    return true;
            }
            return false;
        }
    }

    public static class PatchCampaignStepExtensions
    {
        /// <summary>Whether the step, in its state, accepts the action.</summary>
        public static bool VerifyState(this IPatchCampaignStep patchCampaignStep, CommandAction input)
        {
            switch (input)
            {
                case CommandAction.PatchCampaignStart:
                    return new[] { RunState.NotStarted, RunState.Pending, RunState.Created, RunState.Resuming, RunState.Failed }
                        .Contains(patchCampaignStep.State);
                case CommandAction.Pause:
                    return new[] { RunState.InProgress, RunState.Quarantine, RunState.Scheduled, RunState.Resuming }.Contains(patchCampaignStep.State);
                case CommandAction.Confirm:
                    return patchCampaignStep.State == RunState.Quarantine;
                // Approve and Finalize accept an InProgress step as well as one held in
                // Quarantine. Any action not listed returns false.
                case CommandAction.Approve:
                case CommandAction.Finalize:
                    return patchCampaignStep.State == RunState.Quarantine || patchCampaignStep.State == RunState.InProgress;
            }
            return false;
        }

        /// <summary>
        /// The state the step is in now: a finished or held step keeps its state; a paused (Retry) or
        /// failed step is Created if it never ran, so a manual start starts it afresh; a step waiting
        /// for its start is Scheduled while due later and InProgress once due.
        /// </summary>
        public static RunState CalculateRunState(this IPatchCampaignStep patchCampaignStep)
        {
            switch (patchCampaignStep.State)
            {
                case RunState.Completed:
                case RunState.Quarantine:
                case RunState.Stopped:
                case RunState.Disabled:
                    return patchCampaignStep.State;
                case RunState.Retry:
                case RunState.Failed:
                    // For example, a Failed step with a null TaskId becomes Created, while one
                    // with a task stays Failed.
                    return patchCampaignStep.TaskId == null ? RunState.Created : patchCampaignStep.State;
            }
            // States not listed above, such as NotStarted, Pending or Scheduled, fall through to
            // this date check. The comparison with local DateTime.Now is strict, so a null
            // StartDate or one equal to now gives InProgress. For example, a Pending step due
            // tomorrow returns Scheduled.
            if (patchCampaignStep.StartDate.HasValue && patchCampaignStep.StartDate.Value > DateTime.Now)
                return RunState.Scheduled;
            return RunState.InProgress;
        }
    }
}
