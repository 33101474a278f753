/*
 * Plays one robber in a robbery as a state machine. The robber first walks from the car's robbery
 * path to a spawn under a behavior tree, then hides with renderers off until its isReadyToReturn
 * flag is set. On return it walks along the nav agent to the path's last waypoint, keeping the
 * robbery marked active while visible, then runs the prepared enter-car tree. Boarding, a shootout
 * or death report back to the shared Robbery object, and Done returns the object to the "People"
 * pool.
 */
using UnityEngine;

using System.Collections.Generic;

using Prime31.StateKitLite;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using SWS;

public enum RobberNPCState
{
    Initialized,
    
    Leave,
    Return,
    Hide,
    EnterCar,

    Shootout,

    Dead,
    Done
}

public class RobberNPC : StateKitLite<RobberNPCState>
{
    private Robbery robbery = null;
    private BehaviorTree tree = null;
    private Dictionary<string, ExternalBehaviorTree> trees = null;

    private Car car = null;
    private GameObject spawn = null;

    private Actor actor = null;

    private bool isDriver = false;

    private PolyNavAgent agent = null;

    public RobberNPCState CurrentState { get { return currentState; } }
    
    /// <summary>
    /// Set from outside; Hide_Tick polls it to move the hidden robber to Return.
    /// </summary>
    public bool isReadyToReturn { get; set; }
    public ArmedNPC armedNPC { get; set; }

    protected override void Awake()
    {
        base.Awake();

        tree = GetComponent<BehaviorTree>();

        trees = Game.Instance.trees.trees;
        
        actor = GetComponent<Actor>();
        agent = GetComponent<PolyNavAgent>();

        initialState = RobberNPCState.Initialized;
    }

    public void Init(Car car, GameObject spawn, Story.Event storyEvent, bool isDriver, Robbery robbery)
    {
        this.car = car;
        this.spawn = spawn;
        this.isDriver = isDriver;
        this.robbery = robbery;

        // Init must run after Awake, because Leave_Enter uses the tree and the table of trees
        // fetched there.
        currentState = RobberNPCState.Leave;
    }

    public void ChangeState(RobberNPCState state)
    {
        currentState = state;
    }

    private void Leave_Enter()
    {
        PathManager path;

        // Driver and passenger use separate robbery paths and separate trees on the same car.
        if (isDriver) {
            if (!car.robberyDriver) {
                Debug.LogError("[RobberNPC] Robbery driver path is undefined. Only couple of cars can be used in a robbery");
            }

            path = car.robberyDriver;

            tree.ExternalBehavior = trees["robbery_driver_leave"];
        } else {
            if (!car.robberyPassenger) {
                Debug.LogError("[RobberNPC] Robbery passenger path is undefined");
            }

            path = car.robberyPassenger;

            tree.ExternalBehavior = trees["robbery_passenger_leave"];
        }

        // The robber is placed at the first waypoint of its path before the leave tree walks it to
        // the spawn.
        transform.position = path.waypoints[0].position;

        tree.enabled = true;

        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.GetVariable("destination").SetValue(spawn.transform.position);

        tree.EnableBehavior();
    }

    private void Leave_Tick()
    {
        // Any status other than Running, including failure, hides the robber.
        if (tree.ExecutionStatus != TaskStatus.Running) {
            currentState = RobberNPCState.Hide;
        }
    }

    private void Hide_Enter()
    {
        actor.EnableRenderers(false);
    }

    private void Hide_Tick()
    {
        if (isReadyToReturn == true) {
            currentState = RobberNPCState.Return;
        }
    }

    private void Return_Enter()
    {
        actor.EnableRenderers(true);

        tree.enabled = true;

        PathManager path;

        if (isDriver) {
            if (!car.robberyDriver) {
                Debug.LogError("[RobberNPC] Robbery driver path is undefined");
            }

            path = car.robberyDriver;

            tree.ExternalBehavior = trees["robbery_driver_return"];
        } else {
            if (!car.robberyPassenger) {
                Debug.LogError("[RobberNPC] Robbery passenger path is undefined");
            }

            path = car.robberyPassenger;

            tree.ExternalBehavior = trees["robbery_passenger_return"];
        }

        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        // The return tree is set up with the path's last waypoint but kept from running here;
        // EnterCar_Enter starts it once the nav agent has arrived.
        tree.GetVariable("destination").SetValue(path.waypoints[path.waypoints.Length - 1].position);

        tree.DisableBehavior(true);

        agent.enabled = true;
        agent.maxSpeed = actor.speed;

        // Only a reached result moves on to EnterCar; either result clears the robbery's active
        // flag.
        agent.SetDestination(path.waypoints[path.waypoints.Length - 1].position, ReturnDestinationHandler);
    }

    private void Return_Tick()
    {
        // Refreshed on every tick, so the robbery is marked active whenever it becomes visible
        // during the walk back.
        if (robbery.IsVisible() == true) {
            robbery.SetRobberyActive(true);
        }
    }

    private void ReturnDestinationHandler(bool reached)
    {
        robbery.SetRobberyActive(false);

        if (reached == true) {
            ChangeState(RobberNPCState.EnterCar);
        }
    }

    private void EnterCar_Enter()
    {
        tree.EnableBehavior();
    }

    private void EnterCar_Tick()
    {
        if (tree.ExecutionStatus != TaskStatus.Running) {
            robbery.isRobberInside = true;
            robbery.VisibleRobbers.Remove(this);

            // The driver boarding makes the robbery flee; a passenger only reports itself done.
            if (isDriver == true) {
                robbery.Flee();
            } else {
                robbery.RobberDone();
            }

            robbery.Fugitives += 1;

            currentState = RobberNPCState.Done;
        }
    }

    private void EnterCar_Exit()
    {

    }

    private void Shootout_Enter()
    {
        agent.Stop();

        // Passing false clears the robbery's active flag without moving to EnterCar.
        ReturnDestinationHandler(false);

        armedNPC = gameObject.AddComponent<ArmedNPC>();
        armedNPC.Init();
    }

    private void Shootout_Tick()
    {

    }

    private void Shootout_Exit()
    {

    }

    private void Dead_Enter()
    {
        // Clears the static flag on the Robbery class, not just the flag of this robbery.
        Robbery.IsActive = false;
        
        robbery.Killed += 1;
        robbery.RobberDone();
    }

    private void Done_Enter()
    {
        GetComponent<AutoAnimate>().enabled = true;

        // The object goes back to the "People" pool and only this component is destroyed, so the
        // pooled object can be reused.
        PathologicalGames.PoolManager.Pools["People"].Despawn(transform);
        Destroy(this);
    }
}
