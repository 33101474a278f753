using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SWS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The behaviour trees that the actors run, by name: the story NPCs' actions (the ACTION of the
/// story data), the radio, car and trigger events, the player's work at a parked car and the
/// walks of thieves, prisoners, policemen, robbers and the tow truck driver. Each is built here
/// from small tasks; the callers set the variables by name and wait for the tree to end.
/// </summary>
public class ExBTrees : MonoBehaviour
{
    /// <summary>
    /// Created with the component and filled in Awake, so a reference taken early fills up too.
    /// </summary>
    public Dictionary<string, ExternalBehaviorTree> trees = new Dictionary<string, ExternalBehaviorTree>();

    void Awake()
    {
        // Story NPCs: walk to the goal (goto), or start where spawned or left (spawn, none), then
        // get ready and wait to be talked to (wait, repeat) or idle until the leave conditions
        // hold (idle), then walk out by the despawn point (leave) or end in place (stay, despawn).
        Add("npc_goto_wait_leave", new Sequence(Walk("goal", true), Ready(), Leave()), V3("goal"), V3("despawn"), F("speed"));
        Add("npc_goto_repeat_leave", new Sequence(Walk("goal", true), Ready(), Leave()), V3("goal"), V3("despawn"), F("speed"));
        Add("npc_goto_idle_leave", new Sequence(Walk("goal", true), Idle(), Walk("despawn", true)), V3("goal"), V3("despawn"), F("speed"));
        Add("npc_goto_wait_stay", new Sequence(Walk("goal", true), Ready()), V3("goal"), F("speed"));
        Add("npc_goto_wait_despawn", new Sequence(Walk("goal", true), Ready()), V3("goal"), F("speed"));
        Add("npc_spawn_wait_leave", new Sequence(Ready(), Leave()), V3("despawn"), F("speed"));
        Add("npc_spawn_wait_stay", Ready());
        Add("npc_spawn_wait_despawn", Ready());
        Add("npc_wait_leave", new Sequence(Ready(), Leave()), V3("despawn"), F("speed"));
        Add("npc_wait_stay", Ready());
        Add("npc_wait_despawn", Ready());
        Add("npc_idle_leave", new Sequence(Idle(), Walk("despawn", true)), V3("despawn"), F("speed"));

        // The radio voice and the car talk end when their conversation is over. A trigger's NPC
        // needs no tree: it watches the player's triggers itself.
        Add("npc_radio", new Sequence(Call("Activate", npc => npc.Activate()), WaitFor("WaitTalk", npc => npc.ContinueAction)));
        Add("npc_car", new Sequence(Call("Activate", npc => npc.Activate()), Call("GetReady", npc => npc.GetReady()), WaitFor("WaitTalk", npc => npc.ContinueAction)));
        Add("empty", new Sequence());

        // The player walks the car's path and works there for "Wait" seconds; the search's
        // "Wait" task is the trunk's mini-game. The checks show their close-up while he works:
        // the plate and the tires are put away at the end, the lights by the player's state.
        Add("player_check_plates", new Sequence(WalkPath(), ShowPlate(), Work(), HidePlates()), PlayerVariables());
        Add("player_check_tires", new Sequence(WalkPath(), ShowTires(), Work(), HideTires()), PlayerVariables());
        Add("player_check_lights", new Sequence(WalkPath(), ShowLights(), Work()), PlayerVariables());
        Add("player_search_car", new Sequence(WalkPath(), Work()), PlayerVariables());
        Add("player_check_tires_return", WalkPath(), PlayerVariables());
        Add("player_place_ticket", new Sequence(WalkPath(), Work(), ShowTicket()), PlayerVariables().Concat(new SharedVariable[] { G("ticket") }).ToArray());

        // Paths run from the pavement to the car (thieves, prisoners, policemen returning) or
        // from the car to the pavement (policemen arriving, robbers, the tow driver). The tow
        // truck hooks the car when the driver's approach has ended, and then sends him back.
        Add("driver_return", new Sequence(FollowPath(true), Walk("destination")), PathVariables());
        Add("driver_leave", new Sequence(FollowPath(false), Walk("destination")), PathVariables());
        Add("prisoner_arrest_return", new Sequence(Walk("destination"), FollowPath(true)), PathVariables());
        Add("policeman_arrest_begin", new Sequence(FollowPath(true), Walk("destination")), PathVariables());
        Add("policeman_arrest_return", new Sequence(Walk("destination"), FollowPath(true)), PathVariables());
        Add("robbery_driver_leave", new Sequence(FollowPath(true), Walk("destination")), PathVariables());
        Add("robbery_passenger_leave", new Sequence(FollowPath(true), Walk("destination")), PathVariables());
        Add("robbery_driver_return", new Sequence(Walk("destination"), FollowPath(false)), PathVariables());
        Add("robbery_passenger_return", new Sequence(Walk("destination"), FollowPath(false)), PathVariables());
        Add("towdriver_approach", FollowPath(true), O("path"), G("driver"));
        Add("towdriver_return", FollowPath(false), O("path"), G("driver"));
    }

    private void Add(string name, Task root, params SharedVariable[] variables)
    {
        trees[name] = new ExternalBehaviorTree(name, root, variables);
    }

    #region Variables

    private static SharedVector3 V3(string name) { return new SharedVector3 { Name = name }; }
    private static SharedFloat F(string name) { return new SharedFloat { Name = name }; }
    private static SharedObject O(string name) { return new SharedObject { Name = name }; }
    private static SharedGameObject G(string name) { return new SharedGameObject { Name = name }; }

    private static SharedVariable[] PlayerVariables()
    {
        return new SharedVariable[] { O("CurrentPath"), G("Player"), G("Animator"), G("Slot"), F("Wait") };
    }

    private static SharedVariable[] PathVariables()
    {
        return new SharedVariable[] { O("path"), G("driver"), V3("destination") };
    }

    #endregion

    #region Walking

    /// <summary>
    /// Takes the object's PolyNavAgent through the points, at the tree's "speed" if it has one and
    /// at the actor's speed otherwise. Fails when the agent stops before a point.
    /// </summary>
    private class Walker
    {
        private PolyNavAgent agent;
        private Vector2[] points;
        private int next;
        private bool reached = true;

        public Walker(Task task, Vector2[] points)
        {
            agent = task.gameObject.GetComponent<PolyNavAgent>();
            // A person from the pool comes with the agent switched off.
            agent.enabled = true;
            SharedVariable speed = task.Owner.GetVariable("speed");
            agent.maxSpeed = speed != null ? (float)speed.GetValue() : task.gameObject.GetComponent<Actor>().speed;
            this.points = points;
        }

        public TaskStatus Update()
        {
            if (reached) {
                if (next == points.Length) {
                    return TaskStatus.Success;
                }
                reached = false;
                agent.SetDestination(points[next++], r => reached = r);
                return TaskStatus.Running;
            }
            return agent.hasPath ? TaskStatus.Running : TaskStatus.Failure;
        }

        public void Stop()
        {
            agent.Stop();
        }
    }

    /// <summary>
    /// Walks to the point in the named variable. A story NPC's walk breaks off when the NPC is
    /// forced to.
    /// </summary>
    private static Task Walk(string point, bool storyNPC = false)
    {
        return new ActionTask("Walk " + point,
            t => ((ActionTask)t).State = new Walker(t, new Vector2[] { (Vector3)t.Owner.GetVariable(point).GetValue() }),
            t => {
                if (storyNPC && Broken(t)) {
                    WalkerOf(t).Stop();
                    return TaskStatus.Failure;
                }
                return WalkerOf(t).Update();
            });
    }

    /// <summary>
    /// Walks the waypoints of the "path" variable, first to last or last to first.
    /// </summary>
    private static Task FollowPath(bool forward)
    {
        return new ActionTask(forward ? "FollowPath" : "FollowPathBack",
            t => {
                Transform[] waypoints = ((PathManager)t.Owner.GetVariable("path").GetValue()).waypoints;
                IEnumerable<Transform> order = forward ? waypoints : Enumerable.Reverse(waypoints);
                ((ActionTask)t).State = new Walker(t, order.Select(w => (Vector2)w.position).ToArray());
            },
            t => WalkerOf(t).Update());
    }

    private static Walker WalkerOf(Task task)
    {
        return (Walker)((ActionTask)task).State;
    }

    #endregion

    #region Player

    /// <summary>
    /// The player's splineMove walks the "CurrentPath" variable's path.
    /// </summary>
    private static Task WalkPath()
    {
        return new ActionTask("WalkPath",
            t => t.gameObject.GetComponent<splineMove>().SetPath((PathManager)t.Owner.GetVariable("CurrentPath").GetValue()),
            t => t.gameObject.GetComponent<splineMove>().isMoving ? TaskStatus.Running : TaskStatus.Success);
    }

    private static Task Work()
    {
        return new Wait(new SharedFloat { Name = "Wait" });
    }

    /// <summary>
    /// The car parked in the "Slot" variable's slot.
    /// </summary>
    private static Car SlotCar(Task task)
    {
        return ((GameObject)task.Owner.GetVariable("Slot").GetValue()).GetComponent<ParkingSlot>().parkedCar;
    }

    /// <summary>
    /// Shows the plate close-up of the car's model (the player's registrations, by child name)
    /// with the car's registration number on it.
    /// </summary>
    private static Task ShowPlate()
    {
        return new ActionTask("ShowPlate", t => {
            Car car = SlotCar(t);
            Player player = Game.Instance.PC;
            player.HideAllPlates();
            Transform plate;
            if (player.registrations.TryGetValue(car.info.model, out plate)) {
                plate.GetComponentInChildren<TMPro.TMP_Text>(true).text = CarManager.Instance.GetRegistrationNumber(car.info.registration).ToUpper();
                plate.gameObject.SetActive(true);
            }
            return TaskStatus.Success;
        });
    }

    private static Task HidePlates()
    {
        return new ActionTask("HidePlates", t => {
            Game.Instance.PC.HideAllPlates();
            return TaskStatus.Success;
        });
    }

    /// <summary>
    /// Shows the close-up of the car's tires (the player's tires, named by their state).
    /// </summary>
    private static Task ShowTires()
    {
        return new ActionTask("ShowTires", t => {
            Player player = Game.Instance.PC;
            player.HideAllTires();
            Transform tires;
            if (player.tires.TryGetValue(SlotCar(t).info.tires, out tires)) tires.gameObject.SetActive(true);
            return TaskStatus.Success;
        });
    }

    private static Task HideTires()
    {
        return new ActionTask("HideTires", t => {
            Game.Instance.PC.HideAllTires();
            return TaskStatus.Success;
        });
    }

    /// <summary>
    /// Shows the front and rear lights of the car's model, broken where the car's lights value
    /// says ("front" or "rear").
    /// </summary>
    private static Task ShowLights()
    {
        return new ActionTask("ShowLights", t => {
            Car car = SlotCar(t);
            CarLights.LightSet set;
            if (Game.Instance.PC.carLights.lightSets.TryGetValue(car.info.model, out set)) {
                set.frontBad.SetActive(car.info.lights == "front");
                set.frontGood.SetActive(car.info.lights != "front");
                set.rearBad.SetActive(car.info.lights == "rear");
                set.rearGood.SetActive(car.info.lights != "rear");
            }
            return TaskStatus.Success;
        });
    }

    /// <summary>
    /// Shows the car's ticket under the wiper.
    /// </summary>
    private static Task ShowTicket()
    {
        return new ActionTask("ShowTicket", t => {
            ((GameObject)t.Owner.GetVariable("ticket").GetValue()).SetActive(true);
            return TaskStatus.Success;
        });
    }

    #endregion

    #region Story NPC

    private static StoryNPC NPC(Task task)
    {
        return task.gameObject.GetComponent<StoryNPC>();
    }

    /// <summary>
    /// A story NPC forced to break off (StoryManager.RemoveNPC) counts as done and ends its tree.
    /// </summary>
    private static bool Broken(Task task)
    {
        StoryNPC npc = NPC(task);
        if (!npc.ForcedBreak) {
            return false;
        }
        npc.ContinueAction = true;
        return true;
    }

    private static Task Call(string name, Action<StoryNPC> call)
    {
        return new ActionTask(name, t => {
            call(NPC(t));
            return TaskStatus.Success;
        });
    }

    private static Task WaitFor(string name, Func<StoryNPC, bool> done)
    {
        return new ActionTask(name, t => Broken(t) ? TaskStatus.Failure : done(NPC(t)) ? TaskStatus.Success : TaskStatus.Running);
    }

    /// <summary>
    /// Once its activate conditions hold the NPC gets ready (clickable, or coming to the player
    /// when auto-activated, once the player can talk; with "auto:range" at once), and waits until
    /// its conversation is done. An NPC that failed before (MarkDone from its fail conditions) goes
    /// straight on.
    /// </summary>
    private static Task Ready()
    {
        return new Sequence(
            WaitFor("WaitActivate", npc => npc.ContinueAction || ((npc.ConditionsActivate != null && npc.ConditionsActivate.Count > 0 && npc.ConditionsActivate[0] == "auto:range") || Globals.CheckConditions(npc.ConditionsActivate))
                && (!npc.AutoActivate || Game.Instance.PC.CanTalk)),
            Call("GetReady", npc => { if (!npc.ContinueAction) npc.GetReady(); }),
            WaitFor("WaitTalk", npc => npc.ContinueAction));
    }

    /// <summary>
    /// Waits for the leave conditions, then idling is over and the NPC is done (one that failed
    /// before has been paid by MarkDone).
    /// </summary>
    private static Task Idle()
    {
        return new Sequence(
            WaitFor("WaitLeave", npc => Globals.CheckConditions(npc.ConditionsLeave)),
            Call("IdleDone", npc => {
                if (!npc.ContinueAction) npc.IdleDone();
                npc.ContinueAction = true;
            }));
    }

    private static Task Leave()
    {
        return new Sequence(
            WaitFor("WaitLeave", npc => Globals.CheckConditions(npc.ConditionsLeave)),
            Walk("despawn", true));
    }

    #endregion
}
