// Choices and the bound functions (job 4 and 5).
=== choices_tour ===
Nothing to say yet.
-> camp
