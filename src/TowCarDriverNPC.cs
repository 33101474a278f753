/*
 * Drives a tow-truck driver through behaviour trees. Approach and Return each load an external
 * tree and pass it the car's tow path and this driver. Return_Tick waits for the tree to stop, and
 * Done disposes the driver. Half a second after Return ends, the tow car is told to leave.
 */
using UnityEngine;
using Prime31.StateKitLite;
using System.Collections.Generic;
using SWS;
using BehaviorDesigner.Runtime;

public enum TowCarDriverNPCState{
  None,
  Approach,
  Return,
  Done
}

public class TowCarDriverNPC : StateKitLite<TowCarDriverNPCState>
{
  [HideInInspector]
  public Car currentCar;

  /// <summary>
  /// Other scripts can set this; assigning it runs the StateKitLite exit and enter methods.
  /// </summary>
  public TowCarDriverNPCState CurrentState{
    get{return currentState;}
    set{
      currentState = value;
    }
  }

  Dictionary<string, ExternalBehaviorTree> trees;

  BehaviorTree tree; 

  PolyNavAgent agent;
  
  protected override void Awake()
  {
    base.Awake();
    initialState = TowCarDriverNPCState.None;
    agent = GetComponent<PolyNavAgent>();
    tree = GetComponent<BehaviorTree>();
  }

  private void Approach_Enter(){
    trees = Game.Instance.trees.trees;
    agent.enabled = true;
    tree.enabled = true; //включается уже тут
    tree.StartWhenEnabled = true;
    var path = currentCar.towPath;
    // The key must exist in the shared tree dictionary, or the lookup throws.
    tree.ExternalBehavior = trees["towdriver_approach"];
    ((SharedObject)tree.GetVariable("path")).Value = path;
    ((SharedGameObject)tree.GetVariable("driver")).Value = gameObject;
    tree.EnableBehavior();
  }

  private void Return_Enter(){
    trees = Game.Instance.trees.trees;
    var path = currentCar.towPath;
    tree.ExternalBehavior = trees["towdriver_return"];
    ((SharedObject)tree.GetVariable("path")).Value = path;
    ((SharedGameObject)tree.GetVariable("driver")).Value = gameObject;
    tree.EnableBehavior();
  }

  private void Return_Tick(){
    // Any status other than Running, whether success or failure, ends the return.
    if(tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running){
      SwitchLayer.Layer(gameObject, "Actors"); 
      currentState = TowCarDriverNPCState.Done;
    }
  }

  private void Return_Exit(){
    //сообщить машине
    Invoke("ReturnOnComplete", 0.5F);
  }

  /// <summary>
  /// Runs 0.5 s after Return ends, and does nothing when no car is assigned.
  /// </summary>
  private void ReturnOnComplete(){
    if(currentCar != null){
      currentCar.GetComponent<TowCar>().CurrentState = TowCarState.Leave;
    }
  }

  private void Done_Enter(){
    enabled = false;
    People.DisposePerson(gameObject);
  }
}
