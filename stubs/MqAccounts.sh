#!/bin/sh
# Stand-in for the import program that ImportTool starts: reports the /RuleID it was given.
echo "Import program: $1 $2" | tee -a imports.log
