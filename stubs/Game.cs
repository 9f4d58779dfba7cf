// Stand-in for the host game's own types: only the members the plug-in calls, as plain state.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Actor : MonoBehaviour { }
public class Human : Actor { }
public class Citizen : Human { }
public class Player : Human { }
public class StatusPreset : UnityEngine.Object { }
public class StatusController : MonoBehaviour { }
public class InteractablePreset : UnityEngine.Object { }
public class Interactable : Il2CppSystem.Object { }
public class DialogController : MonoBehaviour { }
public class DialogPreset : UnityEngine.Object { }
public class SessionData : MonoBehaviour { }
public class FirstPersonItemController : MonoBehaviour { }
public class SpatterPatternPreset : UnityEngine.Object { }
public class SideJob : Il2CppSystem.Object { }
public class NewNode : Il2CppSystem.Object { }
public class NewRoom : MonoBehaviour { }
public class EvidenceWitness : Il2CppSystem.Object { }
public class CitizenBehaviour : MonoBehaviour { }
public class TelephoneController : MonoBehaviour { }
public class RetailItemPreset : UnityEngine.Object { }
public class Game : MonoBehaviour { }
