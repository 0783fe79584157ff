MCS = mcs
REFS = -r:System.Windows.Forms.dll -r:System.Drawing.dll -r:System.ServiceProcess.dll -r:System.Data.dll -r:System.Security.dll
SOURCES = $(shell find src -name '*.cs')
TESTS = $(wildcard tests/*.cs)

all: bin/FrontEnd.exe bin/RunUOServer.exe bin/FrontEnd.Tests.dll

bin/MainForm.resources: src/FrontEnd/UI/Main/MainForm.resx
	mkdir -p bin
	resgen $< $@

bin/FrontEnd.exe: $(SOURCES) bin/MainForm.resources
	$(MCS) -target:winexe -out:$@ $(REFS) -resource:bin/MainForm.resources,FrontEnd.MainForm.resources $(SOURCES)

bin/RunUOServer.exe: stubs/RunUOServer.cs
	mkdir -p bin
	$(MCS) -out:$@ $<

bin/FrontEnd.Tests.dll: $(TESTS) bin/FrontEnd.exe
	$(MCS) -target:library -out:$@ $(REFS) -r:bin/FrontEnd.exe -pkg:nunit $(TESTS)

# The tests keep the program's registry settings in bin/, apart from the user's.
test: all
	rm -rf bin/registry
	MONO_REGISTRY_PATH=bin/registry xvfb-run -a nunit-console -nologo -noresult bin/FrontEnd.Tests.dll

run: bin/FrontEnd.exe bin/RunUOServer.exe
	mono bin/RunUOServer.exe 2593 admin admin & \
	mono bin/FrontEnd.exe; \
	kill $$!

clean:
	rm -rf bin

.PHONY: all test run clean
