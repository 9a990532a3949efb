/*
 * Declares shared enums for pop-ups, the conversation loop state, mouth shapes, languages and
 * trigger timing; each is a plain value list with no behaviour of its own.
 */
using UnityEngine;

public enum PopUpType {
  /// <summary>
  /// None is -1, so the first real pop-up, SelectCharacter, takes 0 and the rest count up from
  /// there.
  /// </summary>
  None = -1,
  SelectCharacter, LogOut, LoginError, OutOfTime, PurchaseSuccess, PurchaseProcessing, EndConversation, StillTalking, Disconnect, Connect, ExitCurrentConversation, ExitCreation, ExitEdit, CreateFensadex, DeleteFensadex, UpdateFensadex, ReachMaxCustomCharacter,
  ServiceDown, Error, Notification, Analytics, AppSettings
}

public enum LoopState {
  Setup, Listening, Thinking, Speaking
}

public enum Viseme {
  /// <summary>
  /// Every viseme carries an explicit number from 0 to 21, so reordering the entries here does not
  /// shift any value.
  /// </summary>
  Silence = 0,
  AAA_1 = 1,
  AAA_2 = 2,
  OOO_1 = 3,
  EEE_1 = 4,
  EEE_2 = 5,
  JII = 6,
  UUU_1 = 7,
  OOO_2 = 8,
  AAA_3 = 9,
  OOO_3 = 10,
  AII = 11,
  HHH = 12,
  OOO_4 = 13,
  LLL = 14,
  SSS = 15,
  TTTS = 16,
  EEE_4 = 17,
  FFF = 18,
  DDD = 19,
  KKK = 20,
  PPP = 21,
}

public enum VisemeGroup {
  Silence, A, I, U, E, O, S
}

public enum Language {
  English, Mandarin, Cantonese, Spanish, Swedish, Hindi, French, Arabic, German, Russian, Portuguese, Urdu, Indonesian, Japanese, Turkish, Telugu,
  Bengali, Tamil, Vietnamese, Romanian,
  Korean
}

public enum TriggerTiming {
  CharacterResponds, UserInputRecognized, ASAP
}
