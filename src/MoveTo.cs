/*
 * Steers a NavMeshAgent toward a goal transform on the state-authority peer, copying the agent's
 * planned next position onto the transform each network tick; other peers disable the agent. If
 * the goal has no NavMesh point within half a unit, it asks by RPC for a new hiding box. Speed
 * switches between the hide and chase values.
 */
using Fusion;
using UnityEngine;
using UnityEngine.AI;

public class MoveTo : NetworkBehaviour
{
  public Transform goal;
  public NavMeshAgent agent;

  [SerializeField] float hideSpeed;
  [SerializeField] float chaseSpeed;

  public override void Spawned()
  {
    agent = GetComponent<NavMeshAgent>();
    if (HasStateAuthority)
    {
      // The agent plans but does not move the transform itself; FixedUpdateNetwork applies
      // nextPosition so movement happens within the networked tick.
      agent.updatePosition = false;
    }
    else
    {
      agent.enabled = false;
    }

    if (goal != null)
    {
      agent.destination = goal.position;
    }
  }

  public override void FixedUpdateNetwork()
  {
    if (goal != null)
    {
      float maxError = .5f;
      if (NavMesh.SamplePosition(goal.position, out NavMeshHit hit, maxError, NavMesh.AllAreas))
      {
        agent.destination = goal.position;
      }
      else
      {
        AlienAI.RPC_HideInNewBox(Runner);
        Debug.Log("No valid NavMesh position found near the target");
      }
    }

    if (goal == null)
    {
      agent.destination = transform.position;
      return;
    }



    if (HasStateAuthority)
    {
      transform.position = agent.nextPosition;
    }
  }
  public void SetGoal(Transform destination)
  {
    goal = destination;
  }

  public void ChaseMode()
  {
    agent.speed = chaseSpeed;
  }

  public bool CalculateAndCheckHasPathToObject()
  {

    if (goal != null)
    {
      NavMeshPath path = new NavMeshPath();
      // Computes a fresh path now, unlike HasPathToObject, which reads the agent's current path
      // status.
      agent.CalculatePath(goal.position, path);
      return path.status == NavMeshPathStatus.PathComplete;
    }
    return true;
  }
  public bool HasPathToObject()
  {
    return agent.pathStatus == NavMeshPathStatus.PathComplete;
  }
  public void HideMode()
  {
    agent.speed = hideSpeed;
  }
}
