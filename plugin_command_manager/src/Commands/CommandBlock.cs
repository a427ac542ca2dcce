/*
 * Runs a queue of commands one tick at a time. Each OnUpdate call dequeues and runs instant
 * commands at once, stops on a timer command and updates it every tick until it finishes, and
 * hands group and iteration group commands to commandParser, which builds a nested CommandBlock
 * that this block drives before going on. The shared state is commands, currentCommand,
 * currentTimerCommand and innerCommandBlock, and isCompleted latches true once nothing is left. A
 * parent block reads a child's isProcessedTimerCommandLastTick to decide whether to wait a tick,
 * so callers keep calling OnUpdate until isCompleted is true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace plugin_command_manager.Commands
{
    public class CommandBlock
    {
        /// <summary>
        /// Command taken from the queue and still in progress, either the timer or the group whose
        /// inner block runs; a null value after the dequeue loop is what marks the block completed.
        /// </summary>
        protected ICommand currentCommand;
        
        /// <summary>
        /// Pending commands in enqueue order; null when the block was built without a command list,
        /// which makes the first OnUpdate mark the block completed.
        /// </summary>
        protected System.Collections.Generic.Queue<ICommand> commands;
        
        /// <summary>
        /// Timer being updated each tick; while it is set the dequeue loop does not run, so later
        /// commands wait for it.
        /// </summary>
        protected ITimerCommand currentTimerCommand;
        
        /// <summary>
        /// Nested block built from a group's commands; while it is set, OnUpdate only drives it and
        /// leaves this block's queue alone.
        /// </summary>
        protected CommandBlock innerCommandBlock;
        
        /// <summary>
        /// Builds inner blocks for group commands; when null, group and iteration group commands
        /// are dropped without running.
        /// </summary>
        protected CommandParser commandParser;
        protected string eventId;
        
        /// <summary>
        /// Set true on each tick that updates a timer and cleared when the next command is
        /// dequeued, so it stays true only if the block ended on a timer tick.
        /// </summary>
        public bool isProcessedTimerCommandLastTick;
        
        /// <summary>
        /// Latched true once the block has nothing left to run; OnUpdate returns at once
        /// afterwards.
        /// </summary>
        public bool isCompleted;

        public CommandBlock()
        {
            
        }
        
        /// <summary>
        /// Copies the commands into a queue in enumeration order; a null sequence leaves the queue
        /// null, and eventId goes to commands that take one and to nested blocks.
        /// </summary>
        public CommandBlock(IEnumerable<ICommand> commands, string eventId = null)
        {
            this.eventId = eventId;
            if (commands != null)
            {
                this.commands = new Queue<ICommand>();
                foreach (var command in commands)
                {
                    this.commands.Enqueue(command);
                }
            }
        }
        
        public CommandBlock(IEnumerable<ICommand> commands, CommandParser commandParser, string eventId = null) : this(commands, eventId)
        {
            this.commandParser = commandParser;
        }

        /// <summary>
        /// Counts only commands still queued; the one in progress has already been dequeued and is
        /// not included.
        /// </summary>
        public int UncompletedCommandsCount => commands?.Count ?? 0;
        
        /// <summary>
        /// Grows for each instant command run and each timer finished; group, iteration group and
        /// unrecognized commands do not add to it.
        /// </summary>
        public int CompletedCommandsCount { get; protected set; }

        /// <summary>
        /// Returns a new list snapshot of the queue, or an empty list when there is no queue.
        /// </summary>
        public List<ICommand> UncompletedCommands => commands?.ToList() ?? new List<ICommand>();
        
        public string BlockEventId => eventId;

        /// <summary>
        /// Advances one tick: an inner block, if present, is driven first and holds back the queue
        /// until done; then queued commands are taken in order until a timer or group needs more
        /// ticks; finally the current timer gets dt.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (isCompleted)
            {
                return;
            }
            
            if (commands == null)
            {
                isCompleted = true;
                return;
            }
            
            if (innerCommandBlock != null)
            {
                if (!innerCommandBlock.isCompleted)
                {
                    innerCommandBlock.OnUpdate(dt);
                }
                
                if (innerCommandBlock.isCompleted)
                {
                    // An unfinished iteration group gets a fresh inner block from GetGroup each
                    // time the previous one completes, and that block first runs on the next tick;
                    // the group ends only once IsCompleted is true.
                    if (currentCommand is IIterationGroupCommand iterationGroupParentCommand 
                        && !iterationGroupParentCommand.IsCompleted)
                    {
                        //!!! DOESN'T MARK CURRENT COMMAND IS COMPLETED !!!
                        var group = iterationGroupParentCommand.GetGroup();
                        innerCommandBlock = commandParser?.ParseCommands(group, eventId);
                        return;
                    }
                    
                    // Read before innerCommandBlock is cleared, since that field is the only
                    // reference to the child here.
                    var result = innerCommandBlock.isProcessedTimerCommandLastTick;

                    innerCommandBlock = null;
                    currentCommand = null;
                    
                    if (result)
                    {
                        // inner command is timer command and must be processed in next update
                        // due to instant sequence commands was be processed after timer 
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            
            // Runs instant commands back to back in one tick. Example: queue [instant A, instant
            // B, timer T, instant C] runs A and B, sets T and updates it this same tick; C runs on
            // the tick after T completes.
            while (currentTimerCommand == null && commands.Count > 0)
            {
                // Cleared on each dequeue so the flag reflects only a timer that was the last
                // thing this block ran.
                isProcessedTimerCommandLastTick = false;
                currentCommand = commands.Dequeue();
                var instantCommand = currentCommand as IInstantCommand;
                if (instantCommand != null)
                {
                    currentCommand = null;
                    // Counted before Execute runs.
                    CompletedCommandsCount++;

                    if (instantCommand is IInstantCommandWithEventId instantCommandWithData)
                    {
                        instantCommandWithData.Execute(eventId);
                    }
                    else
                    {
                        instantCommand.Execute();
                    }
                }
                else
                {
                    var timerCommand = currentCommand as ITimerCommand;
                    if (timerCommand != null)
                    {
                        currentTimerCommand = timerCommand;
                    }
                    else
                    {
                        var iterationGroupCommand = currentCommand as IIterationGroupCommand;
                        if (iterationGroupCommand != null)
                        {
                            // Unlike a plain group, this inner block is not updated on this tick;
                            // it first runs on the next OnUpdate.
                            if(commandParser != null)
                            {
                                var group = iterationGroupCommand.GetGroup();
                                innerCommandBlock = commandParser.ParseCommands(group, eventId);
                                return;
                            }
                        
                            // Without a parser the iteration group is skipped and the loop moves
                            // on.
                            currentCommand = null;
                        }
                        else
                        {
                            var groupCommand = currentCommand as IGroupCommand;
                            if (groupCommand != null)
                            {
                                if (commandParser != null)
                                {
                                    var group = groupCommand.GetGroup();
                                    innerCommandBlock = commandParser.ParseCommands(group, eventId);
                                    
                                    // A plain group's inner block is updated at once, so a group
                                    // of only instant commands finishes within this tick and the
                                    // loop continues with the next queued command.
                                    innerCommandBlock.OnUpdate(dt);
                                    if (!innerCommandBlock.isCompleted)
                                    {
                                        return;
                                    }
                                    if (innerCommandBlock.isCompleted)
                                    {
                                        var result = innerCommandBlock.isProcessedTimerCommandLastTick;
                                        innerCommandBlock = null;
                                        currentCommand = null;
                                        if (result)
                                        {
                                            // inner command is timer command and must be processed in next update
                                            // due to instant sequence commands was be processed after timer 
                                            return;    
                                        }
                                    }
                                }
                                else
                                {
                                    currentCommand = null;
                                }
                            }
                            else
                            {
                                // A command of no known kind is dropped without being counted.
                                currentCommand = null;
                            }
                        }
                    }
                }
            }
            
            // Completed current command, update completed blocked
            if (currentCommand == null)
            {
                // Reached when the loop ended with nothing in progress, including a queue that was
                // empty from the start.
                isCompleted = true;
                return;
            }
            
            if (currentTimerCommand != null)
            {
                // A timer gets its first update on the same tick it was dequeued.
                currentTimerCommand.OnUpdate(dt);
                isProcessedTimerCommandLastTick = true;
                if (currentTimerCommand.IsCompleted)
                {
                    currentTimerCommand = null;
                    currentCommand = null;
                    CompletedCommandsCount++;

                    // With commands still queued the block stays open; the next one is dequeued on
                    // the following tick.
                    if (commands.Count == 0)
                    {
                        isCompleted = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Lists ids of the commands still queued, one line each; the command in progress is not
        /// shown.
        /// </summary>
        public override string ToString()
        {
            if (commands == null)
            {
                return "CommandBlock info: eventId " + eventId + " with zero commands";
            }
            
            var stringBuilder = new StringBuilder("CommandBlock info: eventId " + eventId + System.Environment.NewLine);
            
            foreach (var command in commands)
            {
                stringBuilder.AppendLine("--> found command " + command.Id);
            }
            
            return stringBuilder.ToString();
        }
    }
}
